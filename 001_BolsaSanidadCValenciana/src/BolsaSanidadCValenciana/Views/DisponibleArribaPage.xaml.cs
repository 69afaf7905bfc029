/*
 * Lets the user pick a category and department, then loads the counts of available candidates
 * above them through the view model. Each time the page appears, it builds a fresh view model as
 * the binding context and restarts ad loading. Searching checks both picks, shows a loading popup
 * while the view model loads, and logs any failure.
 */
using BolsaSanidadCV.Services;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCVXamarin.Ad;
using System;
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.Views
{
    public partial class DisponibleArribaPage : ContentPage
    {
        /// <summary>
        /// Recreated on every OnAppearing and set as BindingContext, so the handlers below always
        /// use the current instance.
        /// </summary>
        DisponibleArribaViewModel _disponibleArribaViewModel;

        public DisponibleArribaPage()
        {
            InitializeComponent();

            Title = " DISPONIBLES POR ARRIBA";

            DependencyService.Get<IAnalyticsService>().LogEvent("DisponiblesArriba");

            var ayudaButton = new ToolbarItem
            {
                Text = "Ayuda",
                Order = ToolbarItemOrder.Primary,
                Priority = 0
            };
            ayudaButton.Clicked += OnAyudaClicked;

            ToolbarItems.Add(ayudaButton);
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the back button does not leave this
        /// page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            _disponibleArribaViewModel = new DisponibleArribaViewModel();
            BindingContext = _disponibleArribaViewModel;
            AdManager.Reset();
            AdManager.Instance.LoadAds();

            AdManager.Instance.AdLoaded += async (sender, e) => await AdManager.Instance.ShowAd("DisponiblesArriba");
        }

        public async void OnBuscarClicked(object sender, EventArgs e)
        {
            // Department is checked before category, and an empty string counts the same as null,
            // so a missing pick stops the search before any loading.
            if (string.IsNullOrEmpty(_disponibleArribaViewModel.DepartamentoSelected))
            {
                await DisplayAlert("Atención", "El departamentos es obligatorio", "Ok");
                return;
            }

            if (string.IsNullOrEmpty(_disponibleArribaViewModel.CategoriaSelected))
            {
                await DisplayAlert("Atención", "La categoría es obligatoria", "Ok");
                return;
            }

            await DisplayAlert("Atención", "Para posiciones bajas el proceso de carga puede tardar más.", "Ok");

            DependencyService.Get<IModalPopup>().Show("Cargando..");

            try
            {
                await _disponibleArribaViewModel.CargarDatos();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", $"Se ha producido un error al cargar los datos", "Ok");
                // The logged text joins the exception message with the inner exception's message,
                // or with an empty string when there is none.
                ErrorService.CreateError("DisponibleArriba", _disponibleArribaViewModel.DepartamentoSelected, _disponibleArribaViewModel.CategoriaSelected, string.Empty, $"{ex.Message} - {(ex.InnerException?.ToString() != null ? ex.InnerException.Message : string.Empty)}");
            }

            // Runs after the try/catch, so the popup closes whether loading succeeds or throws.
            DependencyService.Get<IModalPopup>().Hidden();
        }

        /// <summary>
        /// Wired to the category picker's SelectedIndexChanged, so each new category reloads the
        /// department choices.
        /// </summary>
        public void OnSelectedCategoriaIndexChanged(object sender, EventArgs e)
        {
            _disponibleArribaViewModel.CargarDepartamentos();
        }

        public async void OnAyudaClicked(object sender, EventArgs e)
        {
            await DisplayAlert("Información", "¿Deseas saber cuántas personas quedan disponibles antes de ti en la lista?", "Ok");
        }
    }
}
