/*
 * Runs the merit-competition search screen: the constructor binds a new view model and logs a page
 * event, and the search button copies the entry text into the view model's Buscador and has it
 * load results, which the list shows through its ConcursoMeritos binding. An empty search stops
 * with an alert. Each time the page appears, it wires list selection to open the chosen entry's
 * web page and loads an ad that is shown once loaded.
 */
using System;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCV.Services;
using BolsaSanidadCVXamarin.Ad;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BolsaSanidadCValenciana.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConcursoMeritosPage : ContentPage
    {
        readonly ConcursoMeritosViewModel _concursoMeritosViewModel;
        public ConcursoMeritosPage()
        {
            InitializeComponent();
            Title = " BUSCADOR CONCURSO MÉRITOS";


            _concursoMeritosViewModel = new ConcursoMeritosViewModel();
            this.BindingContext = _concursoMeritosViewModel;

            // Subscribed once here, not on each appearance, so one tap opens the page once.
            lstConcursoMeritos.ItemSelected += async (sender, e) =>
            {
                var item = (EmpleoPublico)e.SelectedItem;

                // The item's Id is appended as a path to the fixed host and opened by the system.
                await Launcher.OpenAsync(new Uri("https://www.gva.es" + item.Id));
            };
            DependencyService.Get<IAnalyticsService>().LogEvent("ConcursoMeritos");


        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button does not
            // leave this page.
            return true;

        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            AdManager.Reset();

            AdManager.Instance.LoadAds();

            AdManager.Instance.AdLoaded +=async (sender, e) =>
            {
                await AdManager.Instance.ShowAd("ConcursoMeritos");
            };
        }

        public async void OnBuscarClicked(object sender, EventArgs e)
        {
            _concursoMeritosViewModel.Buscador = txtBuscador.Text;

            if (string.IsNullOrEmpty(_concursoMeritosViewModel.Buscador))
            {
                await DisplayAlert("Atención", "La categoría es obligatoria", "Ok");
                return;
            }

            DependencyService.Get<IModalPopup>().Show("Cargando..");

            try
            {
                await _concursoMeritosViewModel.CargarDatos();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Se ha producido un error al cargar los datos", "Ok");
                ErrorService.CreateError("ConcursoMeritosPage", string.Empty, _concursoMeritosViewModel.Buscador, string.Empty, ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));


            }

            // The loading popup is hidden after success and after failure, because the catch above
            // does not rethrow.
            DependencyService.Get<IModalPopup>().Hidden();
        }
    }
}
