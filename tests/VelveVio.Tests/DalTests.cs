using System;
using System.IO;
using System.Linq;
using System.Reflection;
using VelveVio.DAL;
using Xunit;

namespace VelveVio.Tests
{
    public class DalTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "VelveVioDal" + Guid.NewGuid().ToString("N"));
        readonly VelveVioRepository _repository;

        // Each test works on a fresh database file, created by the DAL from the shipped schema.
        public DalTests()
        {
            Directory.CreateDirectory(_folder);
            ResetConnection();
            BaseRepository.ConnectionString = "Data Source=" + Path.Combine(_folder, "VelveVio.sdf");
            _repository = new VelveVioRepository();
        }

        public void Dispose()
        {
            ResetConnection();
            Directory.Delete(_folder, true);
        }

        // SqlDbLayer keeps one connection for the process; drop it so the next test opens its own file.
        static void ResetConnection()
        {
            FieldInfo instance = typeof(SqlDbLayer).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static);
            ((SqlDbLayer)instance.GetValue(null))?.Dispose();
            instance.SetValue(null, null);
        }

        [Fact]
        public void SystemConfigIsReadAndUpdated()
        {
            Assert.Equal("6", _repository.GetSystemConfig("AppConcurrentThread").Single().Value);
            _repository.UpdateSystemConfig(new System.Collections.Generic.Dictionary<string, string> { { "AppConcurrentThread", "3" } });
            Assert.Equal("3", _repository.GetSystemConfig("AppConcurrentThread").Single().Value);
            Assert.Equal(12, _repository.GetSystemConfig("Mail", true).Count);
        }
    }
}
