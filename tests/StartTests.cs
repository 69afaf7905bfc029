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
    }
}
