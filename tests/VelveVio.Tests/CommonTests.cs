using VelveVio.Common;
using Xunit;

namespace VelveVio.Tests
{
    public class CommonTests
    {
        [Fact]
        public void PasswordEncryptedComesBackDecrypted()
        {
            string cipher = Encryption.Encrypt("s3cret pass");
            Assert.NotEqual("s3cret pass", cipher);
            Assert.Equal("s3cret pass", Encryption.Decrypt(cipher));
        }

        [Fact]
        public void WithoutLicenceFileTheCopyIsUnregisteredAndStaysSo()
        {
            string err = "";
            Assert.Null(Encryption.GetRegistrationInformation(ref err));
            Assert.Null(Encryption.GetRegistrationInformation(ref err));
            Assert.Equal(29, Encryption.CurrentMachineId.Length);
        }
    }
}
