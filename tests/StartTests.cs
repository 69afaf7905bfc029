/*
 * Checks where the app starts and how the menu behaves, depending on the stored personal file, the
 * guest flag and the page name given to Host.Start. Start with null is used for a first start.
 * Start with an empty name restarts over the stored properties, which is how the persistence of
 * the file, the guest flag and sign-out is checked.
 */
using System;
using System.Linq;
using BolsaSanidadCV.Start;
using BolsaSanidadCValenciana.Views;
using BolsaSanidadCValenciana.Views.MasterDetailPage;
using Xamarin.Forms;
using Xunit;

namespace BolsaSanidadCV.Tests
{
    public class StartTests : AppTest
    {
        /// <summary>
        /// Reads the menu entry texts in display order, so an entry's index can be used to tap its
        /// row.
        /// </summary>
        static string[] MenuEntries(RootPage root) =>
            ((MenuPage)root.Master).Menu.ItemsSource.Cast<MenuItemExtend>().Select(m => m.Text).ToArray();

        [Fact]
        public void FirstStartShowsLogin()
        {
            var app = Host.Start(null);
            Assert.IsType<BuscarDniPage>(app.MainPage);
        }

        [Fact]
        public void StoredFileStartsAtTheMenuWithThePersonalEntries()
        {
            StoreFicha(Ficha());
            var app = Host.Start("");
            var root = Assert.IsType<RootPage>(app.MainPage);
            Assert.Contains("Mis contratos", MenuEntries(root));
            // With a stored file the detail page opens on the personal file.
            Assert.IsType<FichaPersonalPage>(Host.ShownPage(root));
        }

        [Fact]
        public void GuestEntersTheMenuWithoutThePersonalEntries()
        {
            var app = Host.Start(null);
            ((BuscarDniPage)app.MainPage).OnInvitadoClicked(null, EventArgs.Empty);
            // The guest flag is stored as a boolean property.
            Assert.True((bool)app.Properties["invitado"]);
            // The guest menu is pushed modally over the log-in page.
            var root = Assert.IsType<RootPage>(app.MainPage.Navigation.ModalStack.Single());
            Assert.DoesNotContain("Ficha personal", MenuEntries(root));
            Assert.DoesNotContain("Ficha provisional", MenuEntries(root));
            Assert.IsType<NoticiasPage>(Host.ShownPage(root));
            // A restart with the guest flag stored goes straight to the menu.
            Assert.IsType<RootPage>(Host.Start("").MainPage);
        }

        [Fact]
        public void SignOutClearsTheFileAndReturnsToLogin()
        {
            StoreFicha(Ficha());
            var app = Host.Start("");
            var root = (RootPage)app.MainPage;
            int signOut = Array.IndexOf(MenuEntries(root), "Cerrar sesión");
            ((MenuPage)root.Master).Menu.NotifyRowTapped(signOut, null);
            Assert.IsType<BuscarDniPage>(app.MainPage);
            // Sign-out removes every stored property, not only the file.
            Assert.Empty(app.Properties);
            Assert.IsType<BuscarDniPage>(Host.Start("").MainPage);
        }

        [Fact]
        public void MenuOpensTheProvisionalSpecialAndForecastPages()
        {
            LogIn();
            var root = (RootPage)Application.Current.MainPage;
            string[] entries = MenuEntries(root);
            Assert.Equal("Cerrar sesión", entries.Last());
            // Select is lazy, so each row is tapped and its shown page read only while
            // Assert.Equal enumerates, one entry at a time in this order.
            var opened = new[] { "Ficha provisional", "Departamentos provisional", "Baremación provisional", "Disponibles especiales", "Previsión de trabajo", "Previsión de puntos" }
                .Select(text => { ((MenuPage)root.Master).Menu.NotifyRowTapped(Array.IndexOf(entries, text), null); return Host.ShownPage(root).GetType(); });
            Assert.Equal(new[] { typeof(FichaPersonalProvisionalPage), typeof(DepartamentosProvisionalPage), typeof(BaremacionProvisionalPage), typeof(DisponibleArribaEspecialPage),
                typeof(BolsaSanidadCV.Views.PrevisionTrabajoDepartamentosPage), typeof(BolsaSanidadCV.Views.PrevisionTrabajoPuntosDepartamentosPage) }, opened);
        }

        [Fact]
        public void FileNamedDashIsClearedAtStart()
        {
            var ficha = Ficha();
            // A file whose full name is a single dash counts as no file: the start clears all
            // properties and shows the log-in page.
            ficha.NombreCompleto = "-";
            StoreFicha(ficha);
            Assert.IsType<BuscarDniPage>(Host.Start("").MainPage);
            Assert.Empty(Application.Current.Properties);
        }

        [Fact]
        public void PageNamesRouteToNewsAndNotifications()
        {
            StoreFicha(Ficha());
            // The page names Noticia and Notificación route to news and to notifications even with
            // a stored file.
            Assert.IsType<NoticiasPage>(Host.ShownPage(Host.Start("Noticia").MainPage));
            Assert.IsType<NotificacionesPage>(Host.ShownPage(Host.Start("Notificación").MainPage));
            // A page name that no route takes starts at the menu.
            Assert.IsType<FichaPersonalPage>(Host.ShownPage(Host.Start("Otra").MainPage));
        }
    }
}
