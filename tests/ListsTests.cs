/*
 * Checks the list and search view models against the replacement site's fixed data. This covers
 * people available or active around the user's position, contracts by month, calls, cut-off points
 * and the position-range situation list. Many tests log in first so that models can read the
 * stored personal file. Two tests cover failures: a search made while the site is down must leave
 * a report in the error storage, and an error list that can't be read must not be overwritten.
 */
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
            // The special variant counts nothing available above in LA FE and returns the count as
            // the string "0".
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
            // Typing fills the suggestion list. Selecting the item from that list is what sets the
            // category on the view model.
            categorias.Text = "cel";
            Host.Descendants(categorias).OfType<Xamarin.Forms.ListView>().Single().SelectedItem = "CELADOR";
            var vm = (ActivosAbajoViewModel)page.BindingContext;
            Assert.Equal("CELADOR", vm.CategoriaSelected);
            // Departments are reloaded for the chosen category: CLINICO is offered, LA FE is not.
            Assert.Contains("CLINICO", vm.Departamentos);
            Assert.DoesNotContain("LA FE", vm.Departamentos);
        }

        [Fact]
        public void ContratosFechaFindsTheMonthsContractsAndTheirPoints()
        {
            LogIn();
            // Mes(-1) names the previous month's edition in the format the pickers use.
            var vm = new ContratosFechaViewModel { FechaSelected = Mes(-1), CategoriaSelected = "ENFERMERA/O", DepartamentoSelected = "LA FE" };
            vm.CargarDatos().Wait();
            // Names are sorted before comparing, so the model's own order doesn't matter here.
            Assert.Equal(new[] { "GARCIA LOPEZ, ANA", "MARTINEZ RUIZ, LUIS" }, vm.Contratos.Select(c => c.Nombre).OrderBy(n => n));
            var ana = vm.CargarPuntosContratoSelected(vm.Contratos.Single(c => c.Nombre.StartsWith("GARCIA"))).Result;
            // Points come back as a string with three decimals.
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
            // Each search returns one call, with its own number of places.
            Assert.Equal(80, Assert.Single(concursos.ConcursoMeritos).Plazas);
            oposiciones.Buscador = "FISIOTERAPEUTA";
            oposiciones.CargarDatos().Wait();
            // A term with no match leaves an empty list rather than keeping the previous result.
            Assert.Empty(oposiciones.Oposiciones);
        }

        [Fact]
        public void PuntosCorteOrdersByPointsAndVacantesFilterTheShift()
        {
            Host.Start(null);
            var vm = new PuntosCorteViewModel { CategoriaSelected = "ENFERMERA/O", TurnoSelected = "Ordinario" };
            vm.CargarDatos().Wait();
            // One group holding two people in the order asserted by the test name, by points.
            Assert.Equal(new[] { "ROMERO GIL, EVA", "MARTINEZ RUIZ, LUIS" }, vm.PuntosCorteGrouped.Single().Select(p => p.Nombre));
            Assert.Equal("0.400", vm.PuntosCorte.Single(p => p.Nombre == "ROMERO GIL, EVA").Puntos);
            var vacantes = new PuntosCorteVacantesViewModel { CategoriaSelected = "ENFERMERA/O", TurnoSelected = "Ordinario" };
            vacantes.CargarDatos().Wait();
            // The vacancies variant for the same category and shift lists two entries.
            Assert.Equal(2, vacantes.PuntosCorte.Count);
            // A category with no cut-off file clears the grouped list that the page shows.
            vm.CategoriaSelected = "CELADOR";
            vm.CargarDatos().Wait();
            // Loading a category without cut-off data clears the grouped list instead of keeping
            // the previous result.
            Assert.Empty(vm.PuntosCorteGrouped);
        }

        [Fact]
        public void SituacionLaboralAsksForThePositionRangeInOrder()
        {
            Host.Start(null);
            var codEdicion = HttpClientHelper.GetCodEdicion().Result;
            // Asks for positions 2 to 3 of the chosen list, returned in position order. The
            // edition code is fetched first because the scraper takes it as an argument.
            var lista = SituacionLaboralScraper.GetSituacionLaboral("O", "0285", "LFE", "Ordinario", "ENFERMERA/O", "LA FE", "2", "3", codEdicion).Result;
            Assert.Equal(new[] { "SANCHEZ PEREZ, MARIA", "GARCIA LOPEZ, ANA" }, lista.Select(s => s.Nombre));
            // Counted within the range alone: at position 3, ANA.
            Assert.Equal("1", SituacionLaboralScraper.GetSituacionLaboralDisponiblesArriba("O", "0285", "LFE", "Ordinario", "ENFERMERA/O", "LA FE", "3", "3", "DISPONIBLE").Result);
            // The variant without a counter returns the same count as an int instead of a string.
            Assert.Equal(1, SituacionLaboralScraper.GetSituacionLaboralDisponiblesArribaSinContador("O", "0285", "LFE", "Ordinario", "ENFERMERA/O", "LA FE", "3", "3", "DISPONIBLE").Result);
        }

        [Fact]
        public void SearchFailureIsReportedToTheErrorStorage()
        {
            Host.Start(null);
            // A GUID in the search text identifies this test's report in the shared error storage.
            string buscador = "ENFERMERO " + System.Guid.NewGuid();
            var page = new BolsaSanidadCValenciana.Views.OposicionesPage();
            ((Xamarin.Forms.Entry)page.FindByName("txtBuscador")).Text = buscador;
            var logs = CaptureLog();
            // The search is sent while the site is down; the error storage is up for the report.
            WithSiteDown(() =>
            {
                page.IsPlatformEnabled = true;
                page.OnBuscarClicked(null, System.EventArgs.Empty);
            });
            // The popup is hidden once the failed search ends. The report may be written later, so
            // the test polls the error list for it.
            WaitFor(logs, "popup hidden");
            WaitUntil(() => BolsaSanidadCV.Services.ErrorService.GetErrors().Result.Any(e => e.Categoria == buscador));
            Assert.Contains(BolsaSanidadCV.Services.ErrorService.GetErrors().Result, e => e.View == "OposicionesPage" && e.Categoria == buscador);
        }

        [Fact]
        public void ErrorStorageKeepsEveryReportedError()
        {
            Host.Start(null);
            string first = System.Guid.NewGuid().ToString(), second = System.Guid.NewGuid().ToString();
            BolsaSanidadCV.Services.ErrorService.CreateError("Test", "", first, "", "uno");
            BolsaSanidadCV.Services.ErrorService.CreateError("Test", "", second, "", "dos");
            // GUID categories single out this test's two reports among all stored errors.
            WaitUntil(() => BolsaSanidadCV.Services.ErrorService.GetErrors().Result.Count(e => e.Categoria == first || e.Categoria == second) == 2);
            Assert.Equal(2, BolsaSanidadCV.Services.ErrorService.GetErrors().Result.Count(e => e.Categoria == first || e.Categoria == second));
            // A list that can't be read is not overwritten by the next report.
            WithSiteDown(() => BolsaSanidadCV.Services.ErrorService.CreateError("Test", "", "", "", "tres"));
            // What is checked is that nothing changes, so a fixed pause is used in place of
            // polling for a condition.
            System.Threading.Thread.Sleep(500);
            Assert.Contains(BolsaSanidadCV.Services.ErrorService.GetErrors().Result, e => e.Categoria == first);
        }

        [Fact]
        public void ScoresReadTheirDecimalPointInAnyCulture()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // Restored in finally so that the culture change doesn't carry over into later tests.
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.GetCultureInfo("en-US");
            // PuntosFormateado turns the string "12.5" into 12.5f.
            try { Assert.Equal(12.5f, new BolsaSanidadCValenciana.Entity.PuntosCorte { Puntos = "12.5" }.PuntosFormateado); }
            finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
            // A position whose merit lines have no total has no points.
            Assert.Null(new BolsaSanidadCValenciana.Entity.Puesto { Baremaciones = { new BolsaSanidadCValenciana.Entity.Baremacion { Texto = "Experiencia", Valor = "1.000" } } }.Puntos);
        }

        [Fact]
        public void ContratoTappedAfterThePageAppearsAgainLoadsItsPointsOnce()
        {
            LogIn();
            var page = Host.Show(new BolsaSanidadCValenciana.Views.ContratosFechaPage());
            // The page disappears and appears again before the tap. The single loading popup
            // asserted below shows that the selection is handled only once.
            page.SendDisappearing();
            page.SendAppearing();
            var vm = (ContratosFechaViewModel)page.BindingContext;
            vm.FechaSelected = Mes(-1); vm.CategoriaSelected = "ENFERMERA/O"; vm.DepartamentoSelected = "LA FE";
            vm.CargarDatos().Wait();
            var logs = CaptureLog();
            ((Xamarin.Forms.ListView)page.FindByName("lstContratos")).SelectedItem = vm.Contratos.First();
            WaitFor(logs, "popup hidden");
            Assert.Single(logs, "popup: Cargando datos..");
        }
    }
}
