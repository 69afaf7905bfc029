/*
 * Runs the competition search page: the constructor binds the page to its view model and logs a
 * visit. Each appearance wires list taps to the item's web page and loads an advert. A search
 * copies the entry text into the view model and loads data behind a loading popup.
 */
using System;
using BolsaSanidadCV.Services;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCVXamarin.Ad;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BolsaSanidadCValenciana.Views
{
    public partial class OposicionesPage : ContentPage
    {

        /// <summary>
        /// Shared by the constructor and the search handler; the XAML list binds to its
        /// Oposiciones.
        /// </summary>
        private readonly OposicionesViewModel _oposicionesViewModel;

        public OposicionesPage()
        {

            InitializeComponent();

            this.Title = " BUSCADOR OPOSICIONES";

            _oposicionesViewModel = new OposicionesViewModel();

            BindingContext = _oposicionesViewModel;

            // Subscribed once here, not on each appearance, so one tap opens the page once.
            lstOposiciones.ItemSelected += async (s, e) =>
            {
                var item = (BolsaSanidadCValenciana.Entity.EmpleoPublico)e.SelectedItem;

                await Launcher.OpenAsync(new Uri("https://www.gva.es"+item.Id));
            };

            Xamarin.Forms.DependencyService.Get<IAnalyticsService>().LogEvent("Oposiciones");
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the page stays open.
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            AdManager.Reset();
            AdManager.Instance.LoadAds();
            // The ad is shown only when AdLoaded fires, not directly after LoadAds.
            AdManager.Instance.AdLoaded += async (s, e) =>
            {
                await AdManager.Instance.ShowAd("Oposiciones");
            };

        }


        public async void OnBuscarClicked(object sender, EventArgs e)
        {
            _oposicionesViewModel.Buscador = txtBuscador.Text;

            // Null from an untouched entry and "" both stop here, before the popup is shown.
            if (string.IsNullOrEmpty(_oposicionesViewModel.Buscador))
            {
                await DisplayAlert("Atención", "La categoría es obligatoria", "Ok");

                return;
            }

            DependencyService.Get<IModalPopup>().Show("Cargando..");

            try
            {
                await _oposicionesViewModel.CargarDatos();

            }
            catch(Exception ex)
            {
                await DisplayAlert("Error", "Se ha producido un error al cargar los datos", "Ok");

                ErrorService.CreateError("OposicionesPage", string.Empty, _oposicionesViewModel.Buscador, string.Empty, ex.Message +" - "+(ex.InnerException !=null ? ex.InnerException.Message : string.Empty));

            }


            // Reached after success or a caught failure, so the popup closes in both cases.
            DependencyService.Get<IModalPopup>().Hidden();

        }
    }
}
