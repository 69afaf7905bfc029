/*
 * Lists news items through NoticiasViewModel, which is the BindingContext for the ListView.
 * OnAppearing shows the loading modal, awaits CargarDatos, and then loads an ad whose events hide
 * the modal. Tapping a Noticia pushes its detail page, and the back button is blocked.
 */
using BolsaSanidadCVXamarin.Ad;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BolsaSanidadCValenciana.Views
{
    public partial class NoticiasPage : ContentPage
    {
        /// <summary>
        /// Kept in a field so OnAppearing reloads the same instance the list binds to.
        /// </summary>
        private readonly NoticiasViewModel _noticiasViewModel;

        public NoticiasPage()
        {
            InitializeComponent();

            Title = " NOTICIAS";

            // Crea una instancia de tu ViewModel y asígnala al BindingContext
            _noticiasViewModel = new NoticiasViewModel();
            BindingContext = _noticiasViewModel;

            DependencyService.Get<IAnalyticsService>().LogEvent("Noticias");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            DependencyService.Get<IModalPopup>().Show("Cargando..");

            // Call LoadData on your view model
            await _noticiasViewModel.CargarDatos();

            // Carga de la publidad
            AdManager.Reset();
            // Ad loading starts only after the data has loaded, so the modal covers both steps.
            AdManager.Instance.LoadAds();

            // Asocia el evento al manejador de eventos
            AdManager.Instance.AdLoaded += async (sender, e) => {
                DependencyService.Get<IModalPopup>().Hidden();

                // Muestra la publicidad cuando ya ha sido descargada
                await AdManager.Instance.ShowAd("Noticias");
            };

            AdManager.Instance.AdLoadedError += (sender, e) =>
            {
                DependencyService.Get<IModalPopup>().Hidden();
            };

        }



        public async void OnNoticiaSelected(object sender, ItemTappedEventArgs args)
        {
            // The as cast gives null for anything that is not a Noticia, and the tap is then
            // ignored.
            Noticia item = args.Item as Noticia;

            if (item == null)
            {
                return;
            }

            try
            {
                // Any exception thrown while pushing the page is caught and ignored, so the list
                // stays as it is.
                await Navigation.PushAsync(new BolsaSanidadCV.Views.DetalleNoticia(item));
            }
            catch (Exception)
            {

            }
        }
        protected override bool OnBackButtonPressed()
        {
            // Retorna 'true' para bloquear la acción de retroceso
            return true;
        }
    }
}
