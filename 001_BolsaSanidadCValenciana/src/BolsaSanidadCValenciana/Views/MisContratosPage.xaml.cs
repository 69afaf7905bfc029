/*
 * Sets up a contract search page that binds one view model, logs an analytics event and disables
 * the back button. Each time the page appears it resets the ad manager, loads ads and shows one
 * when loading ends. The search handler checks that the category and both dates are chosen, shows
 * a loading popup, asks the view model to load data, reports any failure to the user and the error
 * service, then hides the popup.
 */
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCVXamarin.Ad;
using System;
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.Views
{
    public partial class MisContratosPage : ContentPage
    {
        private readonly MisContratosViewModel _misContratosViewModel;

        public MisContratosPage()
        {
            InitializeComponent();

            Title = " MIS CONTRATOS";

            _misContratosViewModel = new MisContratosViewModel();

            BindingContext = _misContratosViewModel;


            DependencyService.Get<IAnalyticsService>().LogEvent("MisContratos");

        }

        /// <summary>
        /// Sobreescribimos el evento de OnBackButtonPressed para anular el botón atrás, ya que la MainPage de la aplicación, es un Master Details Page
        /// y si no, al pulsar atrás vuelve a la página de login, :S
        /// </summary>
        /// <returns></returns>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Reassigns the same view model instance held in the field, so selections and results
            // kept in it stay visible when the page reappears.
            BindingContext = _misContratosViewModel;

            AdManager.Reset();
            AdManager.Instance.LoadAds();
            AdManager.Instance.AdLoaded += async delegate {
                    await AdManager.Instance.ShowAd("MisContratos");
                };

        }



        public async void OnBuscarClicked(object sender, EventArgs e)
        {
            // The checks run in order and stop at the first empty field, so the user sees at most
            // one alert per tap.
            if(string.IsNullOrEmpty(_misContratosViewModel.CategoriaSelected))
            {
                await DisplayAlert("Atención", "La categoría es obligatoria", "Ok");
                return;
            }

            if (string.IsNullOrEmpty(_misContratosViewModel.FechaDesde))
            {
                await DisplayAlert("Atención", "La fecha desde es obligatoria", "Ok");
                return;
            }

            if (string.IsNullOrEmpty(_misContratosViewModel.FechaHasta))
            {
                await DisplayAlert("Atención", "La fecha hasta es obligatoria", "Ok");
                return;
            }

            DependencyService.Get<Modals.IModalPopup>().Show("Cargando..");
            try
            {

                await _misContratosViewModel.CargarDatos();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Se ha producido un error al cargar los datos", "Ok");
                // The logged text joins the outer and inner exception messages, and the inner part
                // is empty when there is no inner exception.
                BolsaSanidadCV.Services.ErrorService.CreateError("MisContratosPage", string.Empty, _misContratosViewModel.CategoriaSelected, string.Empty, ex.Message + " - " + (ex.InnerException?.Message ?? string.Empty));
            }
            // This runs after the catch block, so the popup is hidden both on success and on a
            // handled failure.
            DependencyService.Get<Modals.IModalPopup>().Hidden();
        }
    }
}
