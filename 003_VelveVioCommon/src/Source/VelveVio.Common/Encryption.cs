using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace VelveVio.Common
{
    /// <summary>
    /// This class contains method to Encrypt and Decrypt string.
    /// It also provide method to makes password using hardware Id.
    /// </summary>
    public static class Encryption
    {
        #region Private Field Token

        private static string[] registrationinformation;

        // This constants are used to facilitate encryption algorithm 
        private static readonly string initVector = "IV_PLACEHOLDER16";
        private static readonly int keysize = 256;

        // This constant is the default key of the encryption algorithm 
        private static readonly string key = "KEY_PLACEHOLDER";


        private static readonly string salt = "SALT_PLACEHOLDER";
        private static string machineid = InsertDash(PadString(new HardwareIdentifier().GetMachineId(salt), 10));

        #endregion

        #region Public Property Token

        /// <summary>
        /// This property returns the identifier of the current machine.
        /// </summary>
        public static string CurrentMachineId
        {
            get { return machineid; }
        }

        #endregion


        #region Private Method Token

        private static string GetSeed(int appMajorMinorVersion)
        {
            if (appMajorMinorVersion >= 7 && appMajorMinorVersion < 8)
                return "147";
            else if (appMajorMinorVersion >= 8 && appMajorMinorVersion < 9)
                return "367";
            else
                return "";
        }

        private static string[] ReadRegistrationInformation(ref string errMsg)
        {
#pragma warning disable 642
            string appSerialNumber = "";
            string systemfolderpath;

            // Return from cache if already set.
            if (registrationinformation != null)
                return registrationinformation;

            try
            {
                string keyname = "winmp32.dll";
                systemfolderpath = Environment.Is64BitOperatingSystem
                                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SystemX86), keyname)
                                    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), keyname);

                appSerialNumber = File.ReadAllText(systemfolderpath, Encoding.ASCII);

                if (appSerialNumber != "")
                {
                    appSerialNumber = Decrypt(appSerialNumber, ("0" + CurrentMachineId + "1"));
                    string[] appRegInfo = appSerialNumber.Split(new[] { ';' });

                    if (appRegInfo.Length == 6 && appRegInfo[1] == CurrentMachineId)
                    {
                        int appMajorMinorVersion = Convert.ToInt32(appRegInfo[5]);

                        if (appMajorMinorVersion == Singleton.ApplicationMajorProductionVersion)
                        {
                            registrationinformation = appRegInfo;
                            return registrationinformation;
                        }
                        else
                        {
                            errMsg = "Registered Serial Key is not valid for this version of application.";
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
#pragma warning restore 642
        }

        /// <summary>
        /// This method insert "-" into the string after each 5 characters passed.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string InsertDash(string value)
        {
            string stringWithHyphen = Regex.Replace(value, ".{5}", "$0-");
            return stringWithHyphen.Substring(0, 29);
        }

        /// <summary>
        /// This method reverses each block of *byNumber* characters
        /// in the given *originalString*
        /// </summary>
        /// <param name="originalString"></param>
        /// <param name="byNumber"></param>
        /// <returns></returns>
        private static string PadString(string originalString, int byNumber)
        {
            StringBuilder outString = new StringBuilder();
            for (int i = 0; i <= originalString.Length - 1; i += byNumber)
            {
                int length;
                if ((i + byNumber) <= (originalString.Length - 1))
                    length = byNumber;
                else
                    length = originalString.Length - i;

                outString.Append(ReverseString(originalString.Substring(i, length)));
            }
            return outString.ToString();
        }

        /// <summary>
        /// This method reverses the *orginal* string
        /// </summary>
        /// <param name="orginal"></param>
        /// <returns></returns>
        private static string ReverseString(string orginal)
        {
            StringBuilder reverse = new StringBuilder();
            for (int i = orginal.Length - 1; i >= 0; i--)
            {
                reverse.Append(orginal[i]);
            }
            return reverse.ToString();
        }

        /// <summary>
        /// This method replace Non-Alphanumeric characters with their ASCII number
        /// </summary>
        /// <param name="originalString"></param>
        /// <returns></returns>
        private static string ReplaceCharactersWithNumber(string originalString)
        {
            StringBuilder outString = new StringBuilder();
            foreach (char c in originalString)
            {
                if (!char.IsLetterOrDigit(c))
                    outString.Append(Convert.ToInt16(c));
                else
                    outString.Append(c);
            }
            return outString.ToString();
        }

        /// <summary>
        /// This method tranposes the given string based on the position
        /// </summary>
        /// <param name="originalString"></param>
        /// <returns></returns>
        private static string TransposeString(string originalString)
        {
            for (int i = 0; i < originalString.Length; i++)
            {
                //Calculate Index Position
                int index = i * Convert.ToUInt16(originalString[i]);

                index = index % originalString.Length;

                //Get character from old position.
                char charToMove = originalString[i];

                //Delete Character from old pos.
                originalString = originalString.Remove(i, 1);

                //Insert it at the new pos.
                originalString = originalString.Insert(index, charToMove.ToString());
            }
            return originalString;
        }

        private static string MakeHash(string stringToHash, int appMajorMinorVersion)
        {
            String strKey;
            String hashWithDashes;
            Char currentChar;

            strKey = stringToHash.Replace("-", "");

            // The seed gives the 3 block sizes used for padding
            // and the shifts applied to each character.
            // we assume that the length of seed = 3
            string seed = GetSeed(appMajorMinorVersion);
            int[] seedKeys = new int[3];
            seedKeys[0] = Convert.ToInt32(seed[0].ToString(), 10);
            seedKeys[1] = Convert.ToInt32(seed[1].ToString(), 10);
            seedKeys[2] = Convert.ToInt32(seed[2].ToString(), 10);

            //1st Tranposition
            strKey = TransposeString(strKey);

            //2nd Step Padding
            strKey = PadString(strKey, seedKeys[0]);

            //3rd Step Padding
            strKey = PadString(strKey, seedKeys[1]);

            //4th Step Padding
            strKey = PadString(strKey, seedKeys[2]);

            //5th Step
            StringBuilder strHash = new StringBuilder();

            foreach (Char ch in strKey)
            {
                currentChar = ch;
                strHash.Append(ManipulateCharacter(currentChar, seedKeys));
            }

            hashWithDashes = InsertDash(strHash.ToString());
            return hashWithDashes;
        }

        private static Char ManipulateCharacter(Char orginal, int[] seedKeys)
        {
            orginal = Char.ToUpper(orginal);

            //if Letter is in A to H, ten shift it right side by seedKeys[0] * 2.
            if (orginal >= 'A' && orginal <= 'H')
                return Convert.ToChar(Convert.ToInt16(orginal) + (2 * seedKeys[0]));

            if (orginal >= 'I' && orginal <= 'P')
                return Convert.ToChar(Convert.ToInt16(orginal) - seedKeys[2]);

            if (orginal >= 'Q' && orginal <= 'Z')
                return Convert.ToChar(Convert.ToInt16(orginal) - seedKeys[1]);

            if (orginal >= '0' && orginal <= '4')
                return Convert.ToChar(Convert.ToInt16(orginal) + 5);

            if (orginal >= '5' && orginal <= '9')
                return Convert.ToChar(Convert.ToInt16(orginal) - 5);

            return '0';
        }

        /// <summary>
        /// This method encrypts the given string by using key.
        /// </summary>
        /// <param name="plainText"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string EncryptText(string plainText, string key)
        {
            // Convert strings into byte arrays
            // Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8 
            // encoding)
            byte[] initVectorBytes = Encoding.UTF8.GetBytes(initVector);
            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            // First, we must create a password, from which the key will be 
            // derived. This password will be generated from the specified 
            // passphrase.
            PasswordDeriveBytes password = new PasswordDeriveBytes(key, null);
            byte[] keyBytes = password.GetBytes(keysize / 8);

            RijndaelManaged symmetricKey = new RijndaelManaged();

            // Set encryption mode -- Cipher Block Chaining (CBC). Other choices 
            // are: CipherMode.ECB, CipherMode.CFB and CipherMode.OFB.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate encryptor from existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            // Start encrypting.
            cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

            // Finish encrypting.
            cryptoStream.FlushFinalBlock();

            // Convert our encrypted data from a memory stream into a byte array.
            byte[] cipherTextBytes = memoryStream.ToArray();

            // Close both streams.
            memoryStream.Close();
            cryptoStream.Close();

            // Convert encrypted data into a base64-encoded string.
            string cipherText = Convert.ToBase64String(cipherTextBytes);

            // Return encrypted string.
            return cipherText;
        }

        /// <summary>
        /// This method decrypts the given string by using key.
        /// </summary>
        /// <param name="cipherText"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private static string DecryptText(string cipherText, string key)
        {
            if (cipherText == "")
                return "";

            // Convert strings defining encryption key characteristics into byte
            // arrays. Let us assume that strings only contain ASCII codes.
            // If strings include Unicode characters, use Unicode, UTF7, or UTF8
            // encoding.
            byte[] initVectorBytes = Encoding.ASCII.GetBytes(initVector);

            // Convert our ciphertext into a byte array.
            byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

            // First, we must create a password, from which the key will be 
            // derived. This password will be generated from the specified 
            // passphrase.
            PasswordDeriveBytes password = new PasswordDeriveBytes(key, null);
            byte[] keyBytes = password.GetBytes(keysize / 8);

            RijndaelManaged symmetricKey = new RijndaelManaged();

            // Set encryption mode -- Cipher Block Chaining (CBC). Other choices 
            // are: CipherMode.ECB, CipherMode.CFB and CipherMode.OFB.
            symmetricKey.Mode = CipherMode.CBC;

            // Generate decryptor from the existing key bytes and initialization 
            // vector. Key size will be defined based on the number of the key 
            // bytes.
            ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

            // Define memory stream which will be used to hold encrypted data.
            MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

            // Define cryptographic stream (always use Read mode for decryption).
            CryptoStream cryptoStream = new CryptoStream(memoryStream,
                                                          decryptor,
                                                          CryptoStreamMode.Read);

            // Since at this point we don't know what the size of decrypted data
            // will be, allocate the buffer long enough to hold ciphertext;
            // plaintext is never longer than ciphertext.
            byte[] plainTextBytes = new byte[cipherTextBytes.Length];

            // Start decrypting.
            int decryptedByteCount = cryptoStream.Read(plainTextBytes,
                                                       0,
                                                       plainTextBytes.Length);

            memoryStream.Close();
            cryptoStream.Close();

            return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
        }
        #endregion

        #region Public Method Token
        /// <summary>
        /// The method return key for the given stringToHash
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="appMajorVersion"></param>
        /// <returns></returns>
        public static string MakePassword(string applicationId, int appMajorVersion)
        {
            return MakeHash(applicationId, appMajorVersion);
        }

        /// <summary>
        /// This Method return the registered information strore in current machine. It also check the version of the application.
        /// return the registrationinformation, if current system having valid registration key for the current version of the application.
        /// If system contain valid registration key, but for other version of the application then it return error message.
        /// Otherwise return null value.
        /// </summary>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static string[] GetRegistrationInformation(ref string errMsg)
        {
            return ReadRegistrationInformation(ref errMsg);
        }

        /// <summary>
        /// This Method encrypts the given string
        /// </summary>
        /// <param name="plainText"></param>
        /// <returns></returns>
        public static string Encrypt(string plainText)
        {
            return Encrypt(plainText, key);
        }

        /// <summary>
        /// This method encrypts the given string by using key.
        /// </summary>
        /// <param name="plainText"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Encrypt(string plainText, string key)
        {
            return EncryptText(plainText, key);
        }

        /// <summary>
        /// This Method decrypts the given string
        /// </summary>
        /// <param name="cipherText"></param>
        /// <returns></returns>
        public static string Decrypt(string cipherText)
        {
            return Decrypt(cipherText, key);
        }

        /// <summary>
        /// This method decrypts the given string by using key.
        /// </summary>
        /// <param name="cipherText"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string Decrypt(string cipherText, string key)
        {
            return DecryptText(cipherText, key);
        }

        #endregion
    }
}
