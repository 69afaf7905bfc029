/*
 * Checks the chosen department and category, then ties a rewarded advert to loading the forecast.
 * A tap on the button subscribes to the advert's loaded and reward events and asks for an advert.
 * The loaded event shows it, and the reward event has the view model load the forecast behind a
 * loading popup. One view model instance is both the binding context and the source of the
 * selections the tap handler checks. A help item in the toolbar explains the margin of error.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BolsaSanidadCV.ViewModels;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.Analytics;

using MarcTron.Plugin;
using MarcTron.Plugin.Extra;

namespace BolsaSanidadCV.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrevisionTrabajoDepartamentosPage : ContentPage
    {
        /// <summary>
        /// The bindings and the handlers share this one instance; CargarPrevision on it fills what
        /// the list shows through PrevisionTrabajo.
        /// </summary>
        PrevisionTrabajoDepartamentosViewModel _previsionTrabajoViewModel;

        public PrevisionTrabajoDepartamentosPage()
        {
            InitializeComponent();
            Title = " TIEMPO - PREVISION TRABAJO";

            _previsionTrabajoViewModel = new PrevisionTrabajoDepartamentosViewModel();
            BindingContext = this._previsionTrabajoViewModel;
            DependencyService.Get<IAnalyticsService>().LogEvent("PrevisionTrabajoDepartamentos");

            // Ayudas
            ToolbarItem Ayuda = new ToolbarItem()
            {
                Text = "Ayuda",
                Order = ToolbarItemOrder.Secondary,
                Priority = 0
            };

            Ayuda.Clicked += OnAyudaClicked;
            ToolbarItems.Add(Ayuda);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        public async void OnAyudaClicked(object sender, EventArgs e)
        {
            await DisplayAlert("Información", "En base al algoritmo aplicado realiza una predición de cuándo deberían llamarte en meses para darte un contrato.\n\nMUY IMPORTANTE\nLos resultados son una simulación o predicción por lo que tienen un margen de error que hay que tener en cuenta.", "OK");
        }

        public async void OnBuscarClicked(object sender, EventArgs e)
        {
            // The department is checked before the category, so when both are empty only the
            // department alert shows; an empty string counts as missing just as null does.
            if (string.IsNullOrEmpty(_previsionTrabajoViewModel.DepartamentoSelected))
            {
                await DisplayAlert("Atención", "El departamentos es obligatorio", "Ok");
                return;
            }

            if (string.IsNullOrEmpty(_previsionTrabajoViewModel.CategoriaSelected))
            {
                await DisplayAlert("Atención", "La categoría es obligatoria", "Ok");
                return;
            }

            // Muestrar mensaje
            await DisplayAlert("Atención", "Debes ver el anuncio completo para obtener los cálculos de la simulación", "Ok");

            // Muestra el anuncio
            CrossMTAdmob.Current.OnRewardedLoaded -= Current_OnRewardedLoaded;
            // Removing the handler before adding it keeps a single subscription even after
            // repeated taps, so one loaded advert leads to one ShowRewarded call.
            CrossMTAdmob.Current.OnRewardedLoaded += Current_OnRewardedLoaded;

            // Al terminar el anuncio
            CrossMTAdmob.Current.OnUserEarnedReward -= Current_OnUserEarnedReward;
            CrossMTAdmob.Current.OnUserEarnedReward += Current_OnUserEarnedReward;

            // Id de produccion del anuncio
            CrossMTAdmob.Current.LoadRewarded("ca-app-pub-XXXXXXXXXXXXXXXX/XXXXXXXXXX");
        }

        private void Current_OnRewardedLoaded(object sender, EventArgs e)
        {
            CrossMTAdmob.Current.ShowRewarded();
            // Detached once shown, so an ad that another page loads later is not shown from here.
            CrossMTAdmob.Current.OnRewardedLoaded -= Current_OnRewardedLoaded;
        }

        private async void Current_OnUserEarnedReward(object sender, MTEventArgs e)
        {
            // Muestra loading
            DependencyService.Get<IModalPopup>().Show("Cargando..");

            try
            {
                // If loading throws, an error alert is shown instead, and the popup is still
                // hidden afterwards because Hidden runs after the try/catch in both cases.
                await _previsionTrabajoViewModel.CargarPrevision();
            }
            catch
            {
                await DisplayAlert("Error", "Se ha producido un error al cargar los datos", "Ok");
            }

            DependencyService.Get<IModalPopup>().Hidden();

            // Parar de escucharle al anuncio
            CrossMTAdmob.Current.OnUserEarnedReward -= Current_OnUserEarnedReward;
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the hardware back button does not
        /// leave this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
