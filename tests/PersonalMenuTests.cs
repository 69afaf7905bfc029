/*
 * Checks the personal menu's view models and pages for a user logged in against the replacement
 * site. It covers departments and scores grouped by category, the provisional edition, working
 * status, contracts and the work forecasts. The department and score view models are read right
 * after construction. SituacionLaboral and MisContratos need CargarDatos to be awaited, and the
 * forecast pages fill after their search handler runs. WithSiteDown covers the offline cases:
 * empty provisional lists and an error alert.
 */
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
            // CodEdicion is already filled once the view model is built, with no load call.
            Assert.Equal("32", vm.CodEdicion);
            // Groups keep the order of the categories in the personal file, and each group lists
            // its departments by full name.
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
            // The provisional edition has a single category with three departments, unlike the two
            // categories of the definitive one.
            Assert.Equal(new[] { "LA FE", "PESET", "CLINICO" }, Assert.Single(departamentos.DepartamentosGrouped).Select(d => d.PuestoCompleto));
            var baremacion = new BaremacionProvisionalViewModel();
            Assert.Equal("ENFERMERA/O", Assert.Single(baremacion.BaremacionesGrouped).Key);
            // Offline, the provisional pages open empty.
            WithSiteDown(() =>
            {
                // With the site down each provisional view model gives empty lists instead of
                // failing, and the provisional page still binds its view model.
                Assert.Empty(new DepartamentosProvisionalViewModel().DepartamentosGrouped);
                Assert.Empty(new BaremacionProvisionalViewModel().BaremacionesGrouped);
                Assert.Empty(((FichaPersonalProvisionalViewModel)new BolsaSanidadCValenciana.Views.FichaPersonalProvisionalPage().BindingContext).Puestos);
            });
        }

        [Fact]
        public void SituacionLaboralFindsThePersonInEachDepartment()
        {
            LogIn();
            var vm = new SituacionLaboralViewModel();
            vm.CargarDatos().Wait();
            // Three status entries are expected, one of them active at CLINICO.
            Assert.Equal(3, vm.SituacionLaboral.Count);
            Assert.Contains(vm.SituacionLaboral, s => s.Situacion == "ACTIVO (CLINICO)");
        }

        [Fact]
        public void MisContratosCollectsTheContractsOfTheChosenMonths()
        {
            LogIn();
            var vm = new MisContratosViewModel { CategoriaSelected = "ENFERMERA/O", FechaDesde = Mes(-1), FechaHasta = Mes(0) };
            // The month list starts at the current month and goes back one month at a time.
            Assert.Equal(new[] { Mes(0), Mes(-1), Mes(-2) }, vm.FechasIni.Take(3));
            vm.CargarDatos().Wait();
            // Departments are sorted before comparing, so only which ones appear matters, not the
            // order of the contracts.
            Assert.Equal(new[] { "LA FE", "PESET" }, vm.Contratos.Select(c => c.Departamento).OrderBy(d => d));
            // Every contract found must belong to the logged-in person's full name.
            Assert.All(vm.Contratos, c => Assert.Equal("GARCIA LOPEZ, ANA", c.Nombre));
        }

        [Fact]
        public void ContractFieldsKeepTheirAccents()
        {
            LogIn();
            // A range of only the current month yields exactly one contract.
            var vm = new MisContratosViewModel { CategoriaSelected = "ENFERMERA/O", FechaDesde = Mes(0), FechaHasta = Mes(0) };
            vm.CargarDatos().Wait();
            // The value Sí must keep its accent after the response is read.
            Assert.Equal("Sí", vm.Contratos.Single().Breve);
        }

        [Fact]
        public void PrevisionPagesGiveAForecastFromLastYearsContracts()
        {
            LogIn();
            var tiempo = (BolsaSanidadCV.Views.PrevisionTrabajoDepartamentosPage)Host.Show(new BolsaSanidadCV.Views.PrevisionTrabajoDepartamentosPage());
            var tiempoVm = (BolsaSanidadCV.ViewModels.PrevisionTrabajoDepartamentosViewModel)tiempo.BindingContext;
            tiempoVm.CategoriaSelected = "ENFERMERA/O";
            tiempoVm.DepartamentoSelected = "MIS DEPARTAMENTOS";
            // The search handler is called directly with a null sender; the forecast fills
            // asynchronously, hence the wait that follows.
            tiempo.OnBuscarClicked(null, System.EventArgs.Empty);
            WaitUntil(() => tiempoVm.PrevisionTrabajo?.Count > 0);
            // La Fe: two available from position 1 to hers, and in last year's next six months one
            // contract in each of the fifth and sixth.
            Assert.Equal("La previsión es de 5 a 6 mes/es", tiempoVm.PrevisionTrabajo.Single(p => p.Departamento == "LA FE").Mensaje);

            // The points forecast runs the same search and is expected to cover both departments
            // of the file.
            var puntos = (BolsaSanidadCV.Views.PrevisionTrabajoPuntosDepartamentosPage)Host.Show(new BolsaSanidadCV.Views.PrevisionTrabajoPuntosDepartamentosPage());
            var puntosVm = (BolsaSanidadCV.ViewModels.PrevisionTrabajoPuntosDepartamentosViewModel)puntos.BindingContext;
            puntosVm.CategoriaSelected = "ENFERMERA/O";
            puntosVm.DepartamentoSelected = "MIS DEPARTAMENTOS";
            puntos.OnBuscarClicked(null, System.EventArgs.Empty);
            WaitUntil(() => puntosVm.PrevisionTrabajo?.Count > 0);
            Assert.Equal(new[] { "LA FE", "PESET" }, puntosVm.PrevisionTrabajo.Select(p => p.Departamento).OrderBy(d => d));
        }

        [Fact]
        public void SiteDownGivesTheErrorAlert()
        {
            LogIn();
            var logs = CaptureLog();
            WithSiteDown(() =>
            {
                Host.Show(new BolsaSanidadCValenciana.Views.SituacionLaboralPage());
                // The page's load fails while the site is down and shows the error alert, matched
                // in full in the log.
                WaitFor(logs, "alert: Error: Se ha producido un error al cargar los datos");
            });
        }

        [Fact]
        public void PersonNotOnTheListsFindsNoStatusOrContracts()
        {
            // Only the full name of the stored file is changed, and then neither the status list
            // nor the contract list matches her, so both come back empty instead of failing.
            LogIn(ficha => ficha.NombreCompleto = "NADIE NADIE, NADIE");
            var situacion = new SituacionLaboralViewModel();
            situacion.CargarDatos().Wait();
            Assert.Empty(situacion.SituacionLaboral);
            var contratos = new MisContratosViewModel { CategoriaSelected = "ENFERMERA/O", FechaDesde = Mes(-1), FechaHasta = Mes(0) };
            contratos.CargarDatos().Wait();
            Assert.Empty(contratos.Contratos);
        }
    }
}
