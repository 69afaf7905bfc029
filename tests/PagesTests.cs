/*
 * Checks that pages built on the new view models bind to them and show data from a stored personal
 * file, starting the app with an empty page name once the file is stored.
 */
using BolsaSanidadCV.Start;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCValenciana.Views;
using Xunit;

namespace BolsaSanidadCV.Tests
{
    /// <summary>The pages that the new view models serve, opened with a stored personal file.</summary>
    public class PagesTests : AppTest
    {
        [Fact]
        public void FichaPersonalPageShowsTheStoredFile()
        {
            StoreFicha(Ficha());
            Host.Start("");
            var page = new FichaPersonalPage();
            // Appearing is sent before the binding context is inspected, as it is for the pages
            // below.
            page.SendAppearing();
            var vm = Assert.IsType<FichaPersonalViewModel>(page.BindingContext);
            Assert.Equal("GARCIA LOPEZ, ANA", vm.NombreCompleto);
            Assert.Single(vm.Puestos);
        }

        [Fact]
        public void DisponiblesPagesOfferTheStoredCategoriesAndDepartments()
        {
            StoreFicha(Ficha());
            Host.Start("");
            Xamarin.Forms.ContentPage[] pages = { new DisponibleArribaPage(), new DisponibleArribaEspecialPage() };
            foreach (var page in pages)
            {
                page.SendAppearing();
                // Both pages are expected to use a view model assignable to
                // DisponibleArribaViewModel, so one loop checks them alike.
                var vm = Assert.IsAssignableFrom<DisponibleArribaViewModel>(page.BindingContext);
                // The category comes from the stored file, so it reads ENFERMERO/A rather than the
                // site's ENFERMERA/O.
                Assert.Equal(new[] { "ENFERMERO/A" }, vm.Categorias);
                Assert.Equal(2, vm.Departamentos.Count);
                Assert.Equal("TODOS", vm.Departamentos[1]);
            }
        }
    }
}
