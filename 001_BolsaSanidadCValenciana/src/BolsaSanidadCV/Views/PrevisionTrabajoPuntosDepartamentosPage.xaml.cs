/*
 * Gates a points forecast behind a rewarded ad. A button tap checks that both pickers have a
 * value, then loads the ad. The loaded event shows it, and the earned-reward event asks the view
 * model to load the forecast under a loading popup. One view model instance serves as the binding
 * context, so the handler reads the pickers' selections back from it and the list shows whatever
 * it loads.
 */
using BolsaSanidadCV.ViewModels;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Modals;
using MarcTron.Plugin;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BolsaSanidadCV.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrevisionTrabajoPuntosDepartamentosPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and shared with the bindings; every handler reads and
        /// loads through this same instance.
        /// </summary>
        PrevisionTrabajoPuntosDepartamentosViewModel _previsionTrabajoViewModel;
        public PrevisionTrabajoPuntosDepartamentosPage()
        {
            InitializeComponent();

            this.Title = " PUNTOS - PREVISION TRABAJO";
            _previsionTrabajoViewModel = new PrevisionTrabajoPuntosDepartamentosViewModel();
            BindingContext = _previsionTrabajoViewModel;

            DependencyService.Get<IAnalyticsService>().LogEvent("PrevisionTrabajoPuntos");

            // añade el botón de ayuda
            var ayuda = new ToolbarItem
            {
                Text = "Ayuda",
                Order = ToolbarItemOrder.Primary,
                Priority = 0
            };
            ayuda.Clicked += OnAyudaClicked;
            ToolbarItems.Add(ayuda);
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        public async void OnAyudaClicked(object sender, EventArgs e)
        {
            await DisplayAlert("Información", "En base al algoritmo aplicado realiza una predición de cuántos puntos deberías tener para que en los próximos 6 meses " +
                "podrías tener acceso a un contrato.\n\nMUY IMPORTANTE\nLos resultados son una simulación o predicción por lo que tienen un margen de error que hay que tener en cuenta.", "OK");
        }

        public async void OnBuscarClicked(object sender, EventArgs e)
        {
            // Department is checked first, so with both pickers empty only the department message
            // appears.
            if (string.IsNullOrEmpty(_previsionTrabajoViewModel.DepartamentoSelected)) {
                await DisplayAlert("Atención", "El departamentos es obligatorio","Ok");
                return;
            }
            if (string.IsNullOrEmpty(_previsionTrabajoViewModel.CategoriaSelected))
            {
                await DisplayAlert("Atención", "La categoría es obligatoria", "Ok");
                return;
            }

            await DisplayAlert("Atención", "Debes ver el anuncio completo para obtener los cálculos de la simulación", "Ok");
            // Removing each handler before adding it keeps repeated taps from attaching it twice,
            // which would show the ad or load the data more than once.
            CrossMTAdmob.Current.OnRewardedLoaded -= Current_OnRewardedLoaded;
            CrossMTAdmob.Current.OnRewardedLoaded += Current_OnRewardedLoaded;
            CrossMTAdmob.Current.OnUserEarnedReward -= Current_OnUserEarnedReward;
            CrossMTAdmob.Current.OnUserEarnedReward += Current_OnUserEarnedReward;
            CrossMTAdmob.Current.LoadRewarded("ca-app-pub-0000000000000000/0000000000", null);
        }

        private void Current_OnRewardedLoaded(object sender, EventArgs e)
        {
            CrossMTAdmob.Current.ShowRewarded();
            // Detached once shown, so an ad that another page loads later is not shown from here.
            CrossMTAdmob.Current.OnRewardedLoaded -= Current_OnRewardedLoaded;
        }

        private async void Current_OnUserEarnedReward(object sender, MarcTron.Plugin.Extra.MTEventArgs e)
        {
            DependencyService.Get<IModalPopup>().Show("Cargando..");
            // Any exception from the load is caught and turned into an alert, so the popup below
            // is still hidden on failure.
            try
            {
                await _previsionTrabajoViewModel.CargarPrevision();
            }
            catch {
                await DisplayAlert("Error", "Se ha producido un error al cargar los datos", "Ok");
            }

            DependencyService.Get<IModalPopup>().Hidden();
            // The reward handler detaches itself after one load; the next tap on the button
            // attaches it again.
            CrossMTAdmob.Current.OnUserEarnedReward -= Current_OnUserEarnedReward;
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the hardware back press as handled, so it does not leave this
            // page.
            return true;
        }
    }
}
