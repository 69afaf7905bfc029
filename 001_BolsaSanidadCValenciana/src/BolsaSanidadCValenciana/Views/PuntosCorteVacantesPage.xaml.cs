/*
 * Backs a page where the user picks a category and a shift from filtered suggestion boxes and then
 * loads cut-off results through a single view model. The constructor creates that view model, sets
 * the title and adds the help button. OnAppearing binds the view model and starts the ad load. The
 * suggestion handlers fill CategoriaSelected and TurnoSelected, and OnBuscarClicked checks both
 * before it calls CargarDatos, whose data the list shows.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using dotMorten.Xamarin.Forms;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCV.Helpers;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCVXamarin.Ad;

namespace BolsaSanidadCValenciana.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PuntosCorteVacantesPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and kept for the page's whole life, so selections and
        /// loaded results survive when the page reappears.
        /// </summary>
        private readonly PuntosCorteVacantesViewModel _puntosCorteVacantesViewModel;

        public PuntosCorteVacantesPage()
        {
            InitializeComponent();

            _puntosCorteVacantesViewModel = new PuntosCorteVacantesViewModel();
            // The title is built from the view model's Fecha, so Fecha must be set once the
            // constructor has finished.
            Title = " PUNTOS DE CORTE A 10/" + _puntosCorteVacantesViewModel.Fecha + " (5 ULTIMOS CONTRATOS)";

            DependencyService.Get<IAnalyticsService>().LogEvent("PuntosCorteVacantes");

            var ayudaToolBarItem = new ToolbarItem
            {
                Text = "Ayuda",
                Order = ToolbarItemOrder.Primary,
                Priority = 0
            };
            ayudaToolBarItem.Clicked += OnAyudaClicked;
            ToolbarItems.Add(ayudaToolBarItem);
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

            // The binding is set here rather than in the constructor, and it is set again each
            // time the page appears.
            BindingContext = _puntosCorteVacantesViewModel;

            AdManager.Reset();
            AdManager.Instance.LoadAds();
            // The handler is added after LoadAds is called, and it shows the ad under this page's
            // key once loading finishes.
            AdManager.Instance.AdLoaded += async (sender, e) =>
            {
                await AdManager.Instance.ShowAd("PuntosCorteVacantes");
            };
        }

        public async void OnBuscarClicked(object sender, EventArgs e)
        {
            // Category is checked before shift, so with both empty only the category alert
            // appears.
            if (string.IsNullOrEmpty(_puntosCorteVacantesViewModel.CategoriaSelected))
            {
                await DisplayAlert("Atención", "Debe seleccionar una categoría", "Ok");
                return;
            }

            if (string.IsNullOrEmpty(_puntosCorteVacantesViewModel.TurnoSelected))
            {
                await DisplayAlert("Atención", "Debe seleccionar un turno", "Ok");
                return;
            }

            // The loading popup shows only after both checks pass, so an early return never leaves
            // it open.
            DependencyService.Get<IModalPopup>().Show("Cargando..");

            try
            {
                await _puntosCorteVacantesViewModel.CargarDatos();
            }
            catch (Exception exError)
            {
                await DisplayAlert("Error", "Se ha producido un error al cargar los datos", "Ok");
                // The message joins the outer and inner exception texts with " - ", and the inner
                // part is empty when there is no inner exception.
                BolsaSanidadCV.Services.ErrorService.CreateError("PuntosCorteVacantes", string.Empty, _puntosCorteVacantesViewModel.CategoriaSelected,
                                             _puntosCorteVacantesViewModel.TurnoSelected, exError.Message + " - " + (exError.InnerException != null ? exError.InnerException.Message : string.Empty));
            }

            // This runs after the try/catch, so the popup closes both on success and after a
            // caught error.
            DependencyService.Get<IModalPopup>().Hidden();
        }

        public async void OnAyudaClicked(object sender, EventArgs e)
        {
            await DisplayAlert("Información", "Puntos de corte para vacantes aquí se mostrarán las últimas 5 vacantes ofrecidas por la bolsa con su puntuación correspondiente", "Ok");
        }

        private void CmbCategorias_TextChanged(object sender, AutoSuggestBoxTextChangedEventArgs e)
        {
            var autoSuggestBox = (AutoSuggestBox)sender;
            var textFilter = autoSuggestBox.Text;
            // Each list item and the typed text are lowercased and passed through
            // StringHelper.RemoveDiacritics before a substring test. Empty text matches every
            // item, so all categories are listed.
            autoSuggestBox.ItemsSource = _puntosCorteVacantesViewModel.Categorias.Where(x => StringHelper.RemoveDiacritics(x.ToLower()).Contains(StringHelper.RemoveDiacritics(textFilter.ToLower()))).ToList();
        }

        private void CmbCategorias_QuerySubmitted(object sender, AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            if (e.ChosenSuggestion == null)
            {
                // Submitting free text without picking a suggestion keeps the previous selection.
                return;
            }

            _puntosCorteVacantesViewModel.CategoriaSelected = e.ChosenSuggestion.ToString();
        }

        private void CmbTurnos_TextChanged(object sender, AutoSuggestBoxTextChangedEventArgs e)
        {
            var autoSuggestBox = (AutoSuggestBox)sender;
            var textFilter = autoSuggestBox.Text;
            // This uses the same normalised substring filter as the categories, applied to the
            // shift list.
            autoSuggestBox.ItemsSource = _puntosCorteVacantesViewModel.Turnos.Where(x => StringHelper.RemoveDiacritics(x.ToLower()).Contains(StringHelper.RemoveDiacritics(textFilter.ToLower()))).ToList();
        }

        private void CmbTurnos_QuerySubmitted(object sender, AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            if (e.ChosenSuggestion == null)
            {
                return;
            }

            _puntosCorteVacantesViewModel.TurnoSelected = e.ChosenSuggestion.ToString();
        }
    }
}
