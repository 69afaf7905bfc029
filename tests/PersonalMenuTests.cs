using System.Linq;
using BolsaSanidadCV.Start;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.ViewModels;
using Xunit;

namespace BolsaSanidadCV.Tests
{
    /// <summary>The personal menu, for ANA GARCIA LOPEZ logged in against the replacement site.</summary>
    public class PersonalMenuTests : AppTest
    {
        [Fact]
        public void DepartamentosGroupsTheDepartmentsByCategory()
        {
            LogIn();
            var vm = new DepartamentosViewModel();
            Assert.Equal("32", vm.CodEdicion);
            Assert.Equal(new[] { "ENFERMERA/O", "CELADOR" }, vm.DepartamentosGrouped.Select(g => g.Key));
            Assert.Equal(new[] { "LA FE", "PESET" }, vm.DepartamentosGrouped[0].Select(d => d.PuestoCompleto));
        }

        [Fact]
        public void BaremacionGroupsTheScoresByCategory()
        {
            LogIn();
            var vm = new BaremacionViewModel();
            Assert.Equal(new[] { "ENFERMERA/O", "CELADOR" }, vm.BaremacionesGrouped.Select(g => g.Key));
            Assert.NotEmpty(vm.BaremacionesGrouped[0]);
        }

        [Fact]
        public void ProvisionalPagesReadTheProvisionalEdition()
        {
            LogIn();
            var departamentos = new DepartamentosProvisionalViewModel();
            Assert.Equal(new[] { "LA FE", "PESET", "CLINICO" }, Assert.Single(departamentos.DepartamentosGrouped).Select(d => d.PuestoCompleto));
            var baremacion = new BaremacionProvisionalViewModel();
            Assert.Equal("ENFERMERA/O", Assert.Single(baremacion.BaremacionesGrouped).Key);
        }

        [Fact]
        public void SituacionLaboralFindsThePersonInEachDepartment()
        {
            LogIn();
            var vm = new SituacionLaboralViewModel();
            vm.CargarDatos().Wait();
            Assert.Equal(3, vm.SituacionLaboral.Count);
            Assert.Contains(vm.SituacionLaboral, s => s.Situacion == "ACTIVO (CLINICO)");
        }

        [Fact]
        public void MisContratosCollectsTheContractsOfTheChosenMonths()
        {
            LogIn();
            var vm = new MisContratosViewModel { CategoriaSelected = "ENFERMERA/O", FechaDesde = "11 - 2026", FechaHasta = "12 - 2026" };
            Assert.Equal(new[] { "12 - 2026", "11 - 2026", "10 - 2026" }, vm.FechasIni);
            vm.CargarDatos().Wait();
            Assert.Equal(new[] { "LA FE", "PESET" }, vm.Contratos.Select(c => c.Departamento).OrderBy(d => d));
            Assert.All(vm.Contratos, c => Assert.Equal("GARCIA LOPEZ, ANA", c.Nombre));
        }

        [Fact]
        public void SiteDownGivesTheErrorAlert()
        {
            LogIn();
            var logs = CaptureLog();
            WithSiteDown(() =>
            {
                Host.Show(new BolsaSanidadCValenciana.Views.SituacionLaboralPage());
                WaitFor(logs, "alert: Error: Se ha producido un error al cargar los datos");
            });
        }

        [Fact]
        public void PersonNotOnTheListsFindsNoStatusOrContracts()
        {
            LogIn(ficha => ficha.NombreCompleto = "NADIE NADIE, NADIE");
            var situacion = new SituacionLaboralViewModel();
            situacion.CargarDatos().Wait();
            Assert.Empty(situacion.SituacionLaboral);
            var contratos = new MisContratosViewModel { CategoriaSelected = "ENFERMERA/O", FechaDesde = "11 - 2026", FechaHasta = "12 - 2026" };
            contratos.CargarDatos().Wait();
            Assert.Empty(contratos.Contratos);
        }
    }
}
