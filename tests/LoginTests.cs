/*
 * Checks signing in with a DNI and surname against the replacement site, both through
 * BuscarDniViewModel directly and through the log-in page's embedded web form. The view-model
 * tests start the app with no page name and query the personal file. The page tests open the
 * search form and wait for its loading popup to hide, then fill and submit the form in the host
 * browser and watch the captured log and the app properties. The provisional test stores a file
 * first and then reads the provisional edition page.
 */
using System.Linq;
using BolsaSanidadCV.Start;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCValenciana.Views;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xunit;

namespace BolsaSanidadCV.Tests
{
    /// <summary>Log-in by DNI and surname against the replacement site, and the provisional file.</summary>
    public class LoginTests : AppTest
    {
        /// <summary>
        /// Starts the app with no page name before building the view model, so each query runs in a
        /// freshly started host; each call gives a new view model holding only the DNI and surname.
        /// </summary>
        static BuscarDniViewModel Login(string dni, string apellido)
        {
            Host.Start(null);
            return new BuscarDniViewModel { Identificacion = dni, Apellido = apellido };
        }

        [Fact]
        public void DniAndSurnameFindThePersonalFileWithPointsAndPositions()
        {
            // The DNI is padded and lower case, yet the file comes back with 12345678Z, so the
            // search is expected to trim and upper-case it before querying.
            var ficha = Login(" 12345678z ", "garcia").BuscarFichaPersonal().Result;
            Assert.Equal("GARCIA LOPEZ, ANA", ficha.NombreCompleto);
            Assert.Equal("12345678Z", ficha.Dni);
            Assert.Equal(new[] { "ENFERMERA/O", "CELADOR" }, ficha.Puestos.Select(p => p.Categoria));
            Assert.Equal("Ordinario", ficha.Puestos[0].Turno);
            Assert.Equal("25.750", ficha.Puestos[0].Puntos);
            // La Fe ranks LUIS (38.75), MARIA (28), ANA (25.75), JUAN (14.5); Peset MARIA, ANA, EVA.
            Assert.Equal(new[] { "LFE:3/4", "PES:2/3" }, ficha.Puestos[0].Departamentos.Select(d => d.Puesto + ":" + d.Total));
            // Puesto holds the department's short code and Total her place over the number ranked,
            // so La Fe gives 3/4 and Peset 2/3; the full name is in PuestoCompleto.
            Assert.Equal("LA FE", ficha.Puestos[0].Departamentos[0].PuestoCompleto);
        }

        [Fact]
        public void UnknownDniOrWrongSurnameFindsNothing()
        {
            // A DNI absent from the site and a known DNI with a surname that does not match both
            // give a null file, not an exception.
            Assert.Null(Login("99999999R", "GARCIA").BuscarFichaPersonal().Result);
            Assert.Null(Login("12345678Z", "PEREZ").BuscarFichaPersonal().Result);
        }

        [Fact]
        public void StaleTokenIsRefreshedAndTheQueryRepeated()
        {
            // The same view model is queried twice, so the second query reuses whatever session
            // token the first one cached.
            var vm = Login("12345678Z", "GARCIA");
            Assert.NotNull(vm.BuscarFichaPersonal().Result);
            // A new visit to the consultas page starts a new session, so the cached token is stale.
            BolsaSanidadCVXamarin.Helpers.HttpClientHelper.GetCodEdicion().Wait();
            // This only succeeds if the view model notices the rejected token, fetches a new one
            // and repeats the query.
            Assert.Equal("GARCIA LOPEZ, ANA", vm.BuscarFichaPersonal().Result.NombreCompleto);
        }

        [Fact]
        public void ProvisionalPageShowsTheProvisionalEdition()
        {
            // The stored file has only identity fields, with the DNI and surname in lower case, so
            // the page must fetch the provisional edition itself; its points (29.250) and
            // departments (each 1/1) differ from the definitive edition's.
            StoreFicha(new FichaPersonal { Dni = "12345678z", Apellido = "Garcia", NombreCompleto = "GARCIA LOPEZ, ANA" });
            Host.Start("");
            var page = new FichaPersonalProvisionalPage();
            var vm = Assert.IsType<FichaPersonalProvisionalViewModel>(page.BindingContext);
            Assert.Equal("GARCIA LOPEZ, ANA", vm.NombreCompleto);
            var puesto = Assert.Single(vm.Puestos);
            Assert.Equal("29.250", puesto.Puntos);
            Assert.Equal(new[] { "LFE:1/1", "PES:1/1", "CLI:1/1" }, puesto.Departamentos.Select(d => d.Puesto + ":" + d.Total));
        }

        /// <summary>
        /// Prefix of the form's field and form ids, prepended to dni, apellidosNombre and
        /// formConsultaInscritos when filling and submitting.
        /// </summary>
        const string Portlet = "_es_gva_san_BolsaPortlet_INSTANCE_MOrmbf5NqRpX_";

        /// <summary>Opens the log-in page and waits until its web view shows the search form.</summary>
        static (App app, Browser browser, System.Collections.Concurrent.ConcurrentQueue<string> logs) SearchForm()
        {
            var app = Host.Start(null);
            // The log is captured before the page is shown so that the popup hidden entry written
            // while the form loads is not missed.
            var logs = CaptureLog();
            var page = Host.Show(app.MainPage);
            WaitFor(logs, "popup hidden");
            // The returned browser drives the web view named recaptchaView, which holds the search
            // form.
            return (app, Host.Browsers[(WebView)page.FindByName("recaptchaView")], logs);
        }

        [Fact]
        public void LoginPageStoresTheFileFromTheSearchAndOpensThePersonalMenu()
        {
            var (app, browser, logs) = SearchForm();
            browser.Fill(Portlet + "dni", "12345678Z");
            browser.Fill(Portlet + "apellidosNombre", "GARCIA");
            browser.Fill("g-recaptcha-response", "respuesta");
            browser.Submit(Portlet + "formConsultaInscritos").Wait();
            // On success the menu is pushed modally over the log-in page instead of replacing
            // MainPage, so the wait is on the modal stack.
            WaitUntil(() => app.MainPage.Navigation.ModalStack.Count > 0);
            var root = Assert.IsType<BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage>(app.MainPage.Navigation.ModalStack.Single());
            // The file is kept as JSON text under the fichaPersonal property, so it is
            // deserialized to check what was stored.
            var ficha = JsonConvert.DeserializeObject<FichaPersonal>(app.Properties["fichaPersonal"].ToString());
            Assert.Equal("GARCIA LOPEZ, ANA", ficha.NombreCompleto);
            Assert.Equal(new[] { "ENFERMERA/O", "CELADOR" }, ficha.Puestos.Select(p => p.Categoria));
            // The menu must carry the personal entry Mis contratos, showing that it was built for
            // the stored file.
            Assert.Contains("Mis contratos", ((BolsaSanidadCValenciana.Views.MasterDetailPage.MenuPage)root.Master).Menu.ItemsSource
                .Cast<BolsaSanidadCValenciana.Views.MasterDetailPage.MenuItemExtend>().Select(m => m.Text));
        }

        [Fact]
        public void ReturningToTheShownSearchFormLeavesNoLoadingPopup()
        {
            var (app, browser, logs) = SearchForm();
            // Back from the official web page, opened modally over the form.
            app.MainPage.SendDisappearing();
            app.MainPage.SendAppearing();
            // Only the last log entry counts: once the form reappears the popup must end hidden,
            // whatever was logged in between.
            Assert.Equal("popup hidden", logs.Last());
        }

        [Fact]
        public void FileWithManyCategoriesKeepsThemAll()
        {
            var ficha = Login("67890123N", "NAVARRO").BuscarFichaPersonal().Result;
            // All eight categories come back in their order, so the last one is still
            // FISIOTERAPEUTA.
            Assert.Equal(8, ficha.Puestos.Count);
            Assert.Equal("FISIOTERAPEUTA", ficha.Puestos.Last().Categoria);
        }

        [Fact]
        public void LoginPageWithAnUnknownDniGivesItsMessage()
        {
            var (app, browser, logs) = SearchForm();
            browser.Fill(Portlet + "dni", "99999999R");
            browser.Fill(Portlet + "apellidosNombre", "GARCIA");
            browser.Submit(Portlet + "formConsultaInscritos").Wait();
            // The alert text is matched in full against the captured log.
            WaitFor(logs, "alert: Atención: Has introducido tus datos incorrectamente o tienes menos de 1 punto en la bolsa. Consúltalo en la web de la conselleria.");
            // A failed search must not store any file.
            Assert.False(app.Properties.ContainsKey("fichaPersonal"));
            // The page starts the search again and shows the form once more.
            WaitUntil(() => logs.SkipWhile(l => !l.StartsWith("alert: Atención")).Contains("popup hidden"));
            // Entries are searched only from the alert onward, so the popup hidden from the first
            // load does not count.
            Assert.Contains("popup hidden", logs.SkipWhile(l => !l.StartsWith("alert: Atención")));
        }
    }
}
