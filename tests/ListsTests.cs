using System.Linq;
using BolsaSanidadCV.Start;
using BolsaSanidadCValenciana.Scraper;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCVXamarin.Helpers;
using Xunit;

namespace BolsaSanidadCV.Tests
{
    /// <summary>The lists and searches, computed by the replacement site from its data.</summary>
    public class ListsTests : AppTest
    {
        [Fact]
        public void DisponiblesCountsThePeopleAboveInTheChosenState()
        {
            LogIn();
            var disponibles = new DisponibleArribaViewModel { DepartamentoSelected = "TODOS" };
            disponibles.CargarDatos().Wait();
            // La Fe, positions 1 to 3: LUIS (active), MARIA and ANA herself available; Peset 1 to 2: MARIA, ANA.
            Assert.Equal(new[] { "LA FE:2", "PESET:2" }, disponibles.DisponiblesGrouped.Single().Select(d => d.Departamento + ":" + d.NumDisponibles));
            var especial = new DisponibleArribaEspecialViewModel { DepartamentoSelected = "LA FE" };
            especial.CargarDatos().Wait();
            Assert.Equal("0", especial.DisponiblesGrouped.Single().Single().NumDisponibles);
        }

        [Fact]
        public void ActivosAbajoListsTheActivePeopleBelow()
        {
            LogIn();
            var vm = new ActivosAbajoViewModel { CategoriaSelected = "ENFERMERA/O", DepartamentoSelected = "TODOS" };
            vm.CargarDatos().Wait();
            Assert.Equal("ROMERO GIL, EVA", vm.Activos.Single().Nombre);
        }

        [Fact]
        public void ChosenCategoryOffersItsOwnDepartments()
        {
            LogIn();
            var page = Host.Show(new BolsaSanidadCValenciana.Views.ActivosAbajoPage());
            var categorias = (dotMorten.Xamarin.Forms.AutoSuggestBox)page.FindByName("cmbCategorias");
            categorias.Text = "cel";
            Host.Descendants(categorias).OfType<Xamarin.Forms.ListView>().Single().SelectedItem = "CELADOR";
            var vm = (ActivosAbajoViewModel)page.BindingContext;
            Assert.Equal("CELADOR", vm.CategoriaSelected);
            Assert.Contains("CLINICO", vm.Departamentos);
            Assert.DoesNotContain("LA FE", vm.Departamentos);
        }

        [Fact]
        public void ContratosFechaFindsTheMonthsContractsAndTheirPoints()
        {
            LogIn();
            var vm = new ContratosFechaViewModel { FechaSelected = Mes(-1), CategoriaSelected = "ENFERMERA/O", DepartamentoSelected = "LA FE" };
            vm.CargarDatos().Wait();
            Assert.Equal(new[] { "GARCIA LOPEZ, ANA", "MARTINEZ RUIZ, LUIS" }, vm.Contratos.Select(c => c.Nombre).OrderBy(n => n));
            var ana = vm.CargarPuntosContratoSelected(vm.Contratos.Single(c => c.Nombre.StartsWith("GARCIA"))).Result;
            Assert.Equal("25.750", ana.Puntos);
        }

        [Fact]
        public void OposicionesAndConcursoMeritosSearchTheCalls()
        {
            Host.Start(null);
            var oposiciones = new OposicionesViewModel { Buscador = "ENFERMERO" };
            oposiciones.CargarDatos().Wait();
            var oposicion = Assert.Single(oposiciones.Oposiciones);
            Assert.Equal(350, oposicion.Plazas);
            var concursos = new ConcursoMeritosViewModel { Buscador = "ENFERMERO" };
            concursos.CargarDatos().Wait();
            Assert.Equal(80, Assert.Single(concursos.ConcursoMeritos).Plazas);
            oposiciones.Buscador = "FISIOTERAPEUTA";
            oposiciones.CargarDatos().Wait();
            Assert.Empty(oposiciones.Oposiciones);
        }

        [Fact]
        public void PuntosCorteOrdersByPointsAndVacantesFilterTheShift()
        {
            Host.Start(null);
            var vm = new PuntosCorteViewModel { CategoriaSelected = "ENFERMERA/O", TurnoSelected = "Ordinario" };
            vm.CargarDatos().Wait();
            Assert.Equal(new[] { "ROMERO GIL, EVA", "MARTINEZ RUIZ, LUIS" }, vm.PuntosCorteGrouped.Single().Select(p => p.Nombre));
            Assert.Equal("0.400", vm.PuntosCorte.Single(p => p.Nombre == "ROMERO GIL, EVA").Puntos);
            var vacantes = new PuntosCorteVacantesViewModel { CategoriaSelected = "ENFERMERA/O", TurnoSelected = "Ordinario" };
            vacantes.CargarDatos().Wait();
            Assert.Equal(2, vacantes.PuntosCorte.Count);
            // A category with no cut-off file clears the grouped list that the page shows.
            vm.CategoriaSelected = "CELADOR";
            vm.CargarDatos().Wait();
            Assert.Empty(vm.PuntosCorteGrouped);
        }

        [Fact]
        public void SituacionLaboralAsksForThePositionRangeInOrder()
        {
            Host.Start(null);
            var codEdicion = HttpClientHelper.GetCodEdicion().Result;
            var lista = SituacionLaboralScraper.GetSituacionLaboral("O", "0285", "LFE", "Ordinario", "ENFERMERA/O", "LA FE", "2", "3", codEdicion).Result;
            Assert.Equal(new[] { "SANCHEZ PEREZ, MARIA", "GARCIA LOPEZ, ANA" }, lista.Select(s => s.Nombre));
        }

        [Fact]
        public void SearchFailureIsReportedToTheErrorStorage()
        {
            Host.Start(null);
            string buscador = "ENFERMERO " + System.Guid.NewGuid();
            var page = new BolsaSanidadCValenciana.Views.OposicionesPage();
            ((Xamarin.Forms.Entry)page.FindByName("txtBuscador")).Text = buscador;
            var logs = CaptureLog();
            WithSiteDown(() =>
            {
                page.IsPlatformEnabled = true;
                page.OnBuscarClicked(null, System.EventArgs.Empty);
                WaitFor(logs, "popup hidden");
            });
            WaitUntil(() => BolsaSanidadCV.Services.ErrorService.GetErrors().Result.Any(e => e.Categoria == buscador));
            Assert.Contains(BolsaSanidadCV.Services.ErrorService.GetErrors().Result, e => e.View == "ContratosFechaPage" && e.Categoria == buscador);
        }
    }
}
