/*
 * Code-behind for a page that binds to one view model created in the constructor. Each time the
 * page appears it shows a waiting popup and awaits the data load. It then resets the ad manager,
 * starts an ad load and subscribes handlers that hide the popup when the load succeeds or fails,
 * showing the ad on success.
 */
using System;
using BolsaSanidadCValenciana.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BolsaSanidadCVXamarin.Ad;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Modals;

namespace BolsaSanidadCValenciana.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificacionesPage : ContentPage
    {
        private NotificacionesViewModel _notificacionesViewModel;

        public NotificacionesPage()
        {
            InitializeComponent();

            Title = " NOTIFICACIONES";

            _notificacionesViewModel = new NotificacionesViewModel();
            BindingContext = _notificacionesViewModel;

            // Runs once per page instance, not on each appearance.
            DependencyService.Get<IAnalyticsService>().LogEvent("Notificaciones");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<IModalPopup>().Show("Cargando..");
            // Nothing here hides the popup; only the ad handlers below do.
            await _notificacionesViewModel.CargarDatos();

            // Muestra publi
            AdManager.Reset();
            AdManager.Instance.LoadAds();
            AdManager.Instance.AdLoaded += async (sender, e) => {
                DependencyService.Get<IModalPopup>().Hidden();
                await AdManager.Instance.ShowAd("Notificaciones");
            };
            AdManager.Instance.AdLoadedError += (sender, e) => {
                DependencyService.Get<IModalPopup>().Hidden();
            };
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so back navigation never happens.
            return true;
        }
    }
}
