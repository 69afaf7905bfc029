using BolsaSanidadCV.Start;
using BolsaSanidadCValenciana.Views;
using Xunit;

namespace BolsaSanidadCV.Tests
{
    public class StartTests : AppTest
    {
        [Fact]
        public void FirstStartShowsLogin()
        {
            var app = Host.Start(null);
            Assert.IsType<BuscarDniPage>(app.MainPage);
        }

        [Fact]
        public void StoredFileStartsAtTheMenu()
        {
            StoreFicha(Ficha());
            var app = Host.Start("");
            Assert.IsType<BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage>(app.MainPage);
        }
    }
}
