using System;
using System.IO;
using BolsaSanidadCV.Start;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BolsaSanidadCV.Tests
{
    /// <summary>Each test starts from an empty properties file, as on a first start.</summary>
    public abstract class AppTest : IDisposable
    {
        protected AppTest()
        {
            Environment.SetEnvironmentVariable("BOLSA_PROPERTIES", Path.Combine(Path.GetTempPath(), "bolsa-tests-" + Guid.NewGuid() + ".json"));
            Host.Init();
        }

        public void Dispose() => File.Delete(Host.PropertiesFile);
    }
}
