/*
 * Shows the signed-in user's forum profile by binding the page to a MiPerfilViewModel that is
 * created once per page. Each time the page appears, a busy popup covers it while the view model
 * loads its data. The back button and the back handler both open the forum through a new modal
 * RootPage instead of popping this page. A secondary toolbar item shows the fixed scoring and
 * level rules in an alert.
 */
using BolsaSanidadCV.ViewModels;
using BolsaSanidadCValenciana.Analytics;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.Views.MasterDetailPage;

namespace BolsaSanidadCV.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MiPerfilPage : ContentPage
    {

        /// <summary>
        /// Shared by the constructor, which sets it as BindingContext, and OnAppearing, which fills
        /// it, so the loaded values reach the bound labels.
        /// </summary>
        MiPerfilViewModel _miPerfilViewModel;
        public MiPerfilPage()
        {
            InitializeComponent();

            this.Title = " MI PERFIL";
            _miPerfilViewModel = new MiPerfilViewModel();
            BindingContext = _miPerfilViewModel;

            // Logged once per page construction, not on each appearance.
            DependencyService.Get<IAnalyticsService>().LogEvent("MiPerfil");

            var toolbaritem = new ToolbarItem { Text = "Ayuda", Order = ToolbarItemOrder.Secondary, Priority = 0 };
            toolbaritem.Clicked += OnAyudaClicked;
            this.ToolbarItems.Add(toolbaritem);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // The popup stays up until CargarDatos finishes or fails, and the load repeats on
            // every appearance.
            DependencyService.Get<IModalPopup>().Show("Cargando..");

            try
            {
                await _miPerfilViewModel.CargarDatos();
            }
            catch
            {
                await DisplayAlert("Error", "Se ha producido un error al cargar los datos", "Ok");
            }

            DependencyService.Get<IModalPopup>().Hidden();
        }

        private async void BtnAtras_Clicked(object sender, System.EventArgs e)
        {
            // An empty argument array is passed for ForoPage.
            object[] myObject = new object[0];
            await Navigation.PushModalAsync(new RootPage(typeof(ForoPage), myObject));
        }

        protected override bool OnBackButtonPressed()
        {
            object[] myObject = new object[0];
            Navigation.PushModalAsync(new RootPage(typeof(ForoPage), myObject));
            // Returning true marks the back press as handled, so the default navigation does not
            // also run.
            return true;
        }

        /// <summary>
        /// Ayuda al click en el botón de información
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public async void OnAyudaClicked(object sender, EventArgs e)
        {

            // The rules in this text are fixed here and are not computed from the view model.
            await DisplayAlert("Información", "PUNTUACIÓN\n" + "" +
                "Por cada pregunta realizada 2 puntos\n" +
                "Por cada respuesta escrita 3 puntos\n" +
                "Por cada respuesta aceptada 10 puntos\n" +
                "NIVELES\n" +
                "Nivel 1\n" +
                "Puntos entre 1 y 24\n" +
                "Nivel 2\n" +
                "Puntos entre 25 y 99\n" +
                "Nivel 3\n" +
                "Puntos entre 100 y 249\n" +
                "Nivel 4\n" +
                "Puntos entre 250 y 449\n" +
                "Nivel 5\n" +
                "Puntos entre 500 y 999\n", "Ok");

        }
    }
}
