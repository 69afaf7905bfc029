/*
 * Drives the page where the user picks a category and a department and sees grouped counts from
 * the view model. OnAppearing builds a fresh view model, binds it and starts ad loading. The
 * pickers and the search button then call into that same instance. A category change reloads the
 * departments. The search checks both selections before loading data behind a modal popup, and
 * reports failures by alert and to the error service.
 */
using BolsaSanidadCV.Services;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCVXamarin.Ad;
using BolsaSanidadCValenciana.ViewModels;
using System;
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.Views
{
    public partial class DisponibleArribaEspecialPage : ContentPage
    {
        DisponibleArribaEspecialViewModel _disponibleArribaEspecialViewModel;
        
        public DisponibleArribaEspecialPage()
        {
            InitializeComponent();
			Title = " DISPONIBLES ESPECIALES POR ARRIBA";
            DependencyService.Get<IAnalyticsService>().LogEvent("DisponiblesArribaEspecial");
            var ayudaToolbarItem = new ToolbarItem { Text = "Ayuda", Order = ToolbarItemOrder.Secondary, Priority = 0 };
            ayudaToolbarItem.Clicked += OnAyudaClicked;
            ToolbarItems.Add(ayudaToolbarItem);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so it does not pop this
            // page.
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // A new view model on every appearance clears earlier selections and results.
            _disponibleArribaEspecialViewModel = new DisponibleArribaEspecialViewModel();
            BindingContext = _disponibleArribaEspecialViewModel;

            //gestion publicidad
            AdManager.Reset();
            AdManager.Instance.LoadAds();
            // The handler shows an ad as soon as one loads, tagged with this page's name.
            AdManager.Instance.AdLoaded += async (sender, e) => {
                //show ad inmediately
                await AdManager.Instance.ShowAd("DisponiblesArribaEspecial");
            };
        }

        public async void OnBuscarClicked(object sender, EventArgs e)
        {
            // Department is checked before category, so with both empty only the department alert
            // shows.
            if (string.IsNullOrEmpty(_disponibleArribaEspecialViewModel.DepartamentoSelected))
            {
                await DisplayAlert("Atención", "El departamentos es obligatorio", "Ok");
                return;
            }

            if (string.IsNullOrEmpty(_disponibleArribaEspecialViewModel.CategoriaSelected))
            {
                await DisplayAlert("Atención", "La categoría es obligatoria", "Ok");
                return;
            }
            await DisplayAlert("Atención", "Para posiciones bajas el proceso de carga puede tardar más.", "Ok");
            DependencyService.Get<IModalPopup>().Show("Cargando..");

            try
            {
                await _disponibleArribaEspecialViewModel.CargarDatos();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Se ha producido un error al cargar los datos", "Ok");
                // The log text is the exception message, plus " - " and the inner exception's
                // message when one exists.
                ErrorService.CreateError("DisponibleArribaEspecial", _disponibleArribaEspecialViewModel.DepartamentoSelected, _disponibleArribaEspecialViewModel.CategoriaSelected, string.Empty, ex.Message + " - " + (ex.InnerException?.ToString() != null ? ex.InnerException.Message : string.Empty));
            }
            // Reached after success or a caught failure, so the popup does not stay open after a
            // load error.
            DependencyService.Get<IModalPopup>().Hidden();
        }

        public async void OnAyudaClicked(object sender, EventArgs e)
        {         
            await DisplayAlert("Información", "¿Deseas saber cuántas personas quedan disponibles en estado especial antes de ti en la lista?", "Ok");
        }

        public void OnSelectedCategoriaIndexChanged(object sender, EventArgs e)
        {
            _disponibleArribaEspecialViewModel.CargarDepartamentos();
        }
    }
}
