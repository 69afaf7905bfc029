using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BolsaSanidadCValenciana.Entity;
using Newtonsoft.Json;
using BolsaSanidadCV.Start;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BolsaSanidadCV.Tests
{
    /// <summary>Each test starts from an empty properties file, as on a first start.</summary>
    public abstract class AppTest : IDisposable
    {
        /// <summary>The replacement servers (stubs/Servers) and Azurite, started by .ci/run or the README.</summary>
        static AppTest()
        {
            if (Environment.GetEnvironmentVariable("BOLSA_SERVERS") == null)
                Environment.SetEnvironmentVariable("BOLSA_SERVERS", "http://127.0.0.1:5080");
            if (Environment.GetEnvironmentVariable("BOLSA_STORAGE") == null)
                Environment.SetEnvironmentVariable("BOLSA_STORAGE", "UseDevelopmentStorage=true");
        }

        protected AppTest()
        {
            Environment.SetEnvironmentVariable("BOLSA_PROPERTIES", Path.Combine(Path.GetTempPath(), "bolsa-tests-" + Guid.NewGuid() + ".json"));
            Host.Init();
            Host.Log = Console.WriteLine;
            Host.AlertAnswer = false;
            // As in a new process, no page of an earlier test listens to the ad plug-in.
            foreach (var field in typeof(MarcTron.Plugin.MTAdmobStandIn).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                if (typeof(Delegate).IsAssignableFrom(field.FieldType)) field.SetValue(MarcTron.Plugin.CrossMTAdmob.Current, null);
        }

        public void Dispose() => File.Delete(Host.PropertiesFile);

        /// <summary>Runs an action while the replacement site can't be reached.</summary>
        protected static void WithSiteDown(Action action)
        {
            var servers = Environment.GetEnvironmentVariable("BOLSA_SERVERS");
            Environment.SetEnvironmentVariable("BOLSA_SERVERS", "http://127.0.0.1:9");
            try { action(); }
            finally { Environment.SetEnvironmentVariable("BOLSA_SERVERS", servers); }
        }

        /// <summary>Keeps what the host prints from here on.</summary>
        protected static System.Collections.Concurrent.ConcurrentQueue<string> CaptureLog()
        {
            var logs = new System.Collections.Concurrent.ConcurrentQueue<string>();
            Host.Log = logs.Enqueue;
            return logs;
        }

        /// <summary>Waits up to five seconds for what the app does in the background.</summary>
        protected static void WaitUntil(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++) System.Threading.Thread.Sleep(50);
        }

        /// <summary>Waits for a line that the host prints.</summary>
        protected static void WaitFor(System.Collections.Concurrent.ConcurrentQueue<string> logs, string line)
        {
            WaitUntil(() => logs.Contains(line));
            Assert.Contains(line, logs);
        }

        /// <summary>Logs ANA GARCIA LOPEZ in against the replacement site, the file changed as asked, and starts at the menu.</summary>
        protected static void LogIn(Action<FichaPersonal> change = null)
        {
            Host.Start(null);
            var ficha = new BolsaSanidadCValenciana.ViewModels.BuscarDniViewModel { Identificacion = "12345678Z", Apellido = "GARCIA" }.BuscarFichaPersonal().Result;
            change?.Invoke(ficha);
            StoreFicha(ficha);
            Host.Start("");
        }

        /// <summary>Stores a personal file as the log-in page does, for a start that follows.</summary>
        protected static void StoreFicha(FichaPersonal ficha)
        {
            var properties = new Dictionary<string, object> { ["fichaPersonal"] = JsonConvert.SerializeObject(ficha) };
            File.WriteAllText(Host.PropertiesFile, JsonConvert.SerializeObject(properties));
        }

        /// <summary>An edition's label as the pickers show it, months from the current one: "DICIEMBRE - 2026".</summary>
        protected static string Mes(int months)
        {
            var date = DateTime.Now.AddMonths(months);
            return BolsaSanidadCValenciana.Constantes.MesesContantes.Get()[date.Month] + " - " + date.Year;
        }

        protected static FichaPersonal Ficha() => new FichaPersonal
        {
            Dni = "12345678Z", Apellido = "GARCIA", NombreCompleto = "GARCIA LOPEZ, ANA",
            Puestos = new List<Puesto> { new Puesto { Categoria = "ENFERMERO/A", Turno = "LIBRE",
                Departamentos = new List<Departamento> { new Departamento { Puesto = "06", Total = "12 / 300", Categoria = "ENFERMERO/A" } } } }
        };
    }
}
