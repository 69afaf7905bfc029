/*
 * Lets the user pick a category and a track in two filterable suggestion boxes, then loads the
 * data for that pair into a view model whose PuntosCorteGrouped the XAML list is bound to. Each
 * keystroke refilters a box's suggestions against the view model's lists, and submitting a
 * suggestion stores it as the selection. OnBuscarClicked requires both selections, then wraps
 * CargarDatos in a loading popup and an error alert. The page also adds a help toolbar item,
 * swallows the back button and loads and shows an ad each time it appears.
 */
using BolsaSanidadCV.Helpers;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCVXamarin.Ad;
using dotMorten.Xamarin.Forms;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BolsaSanidadCValenciana.Views
{
    public partial class PuntosCortePage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and shared by the title, the selections, the search and
        /// the list binding.
        /// </summary>
        private readonly PuntosCorteViewModel _puntosCorteViewModel = null;

        public PuntosCortePage()
        {
            InitializeComponent();

            _puntosCorteViewModel = new PuntosCorteViewModel();

            Title = " PUNTOS DE CORTE A 10/" + _puntosCorteViewModel.Fecha;
            DependencyService.Get<IAnalyticsService>().LogEvent("PuntosCorte");

            var button = new ToolbarItem() { Text = "Ayuda", Order = ToolbarItemOrder.Secondary, Priority = 0 };
            button.Clicked += OnAyudaClicked;
            ToolbarItems.Add(button);
        }

        //nothing to do (doesn't allow to dismiss)
        protected override bool OnBackButtonPressed()
        {
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Set on appearing, so the list's bindings only resolve against the view model once
            // the page is shown.
            this.BindingContext = _puntosCorteViewModel;

            AdManager.Reset();
            AdManager.Instance.LoadAds();
            // When the ad load event fires, the ad is shown under the "PuntosCorte" key.
            AdManager.Instance.AdLoaded += async delegate {
               await AdManager.Instance.ShowAd("PuntosCorte");
            };
        }

        public async void OnBuscarClicked(object sender, EventArgs e)
        {
            // Category is checked first, so with both missing only the category alert appears and
            // nothing loads.
            if (string.IsNullOrEmpty(_puntosCorteViewModel.CategoriaSelected))
            {
                await DisplayAlert("Atención", "Debe seleccionar una categoría", "Ok");
                return;
            }

            if (string.IsNullOrEmpty(_puntosCorteViewModel.TurnoSelected))
            {
                await DisplayAlert("Atención", "Debe seleccionar un turno", "Ok");
                return;
            }

            // The popup is hidden below on both success and failure, because the catch does not
            // rethrow.
            DependencyService.Get<IModalPopup>().Show("Cargando..");

            try
            {
                await _puntosCorteViewModel.CargarDatos();
            }
            catch (System.Exception ex)
            {
                await DisplayAlert("Error", "Se ha producido un error al cargar los datos", "Ok");
                
                // The logged text joins the outer and inner messages, with an empty inner part
                // when there is no inner exception.
                BolsaSanidadCV.Services.ErrorService.CreateError("PuntosCorte", string.Empty, _puntosCorteViewModel.CategoriaSelected, _puntosCorteViewModel.TurnoSelected, ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }

            DependencyService.Get<IModalPopup>().Hidden();
        }

        public async void OnAyudaClicked(object sender, EventArgs e)
        {
            await DisplayAlert("Información", "¿Quiéres saber dónde tiene más probabilidad para ser contratado? El apartado 'Puntos de corte' te dice la puntuación de la última persona contratada a la fecha señalada ordenado por categoría y departamento.", "Ok");
        }


        private void CmbCategorias_TextChanged(object sender, AutoSuggestBoxTextChangedEventArgs e)
        {
            AutoSuggestBox autoSuggestBox = (AutoSuggestBox)sender;

            string textFilter = autoSuggestBox.Text;

            // Case- and accent-insensitive substring match, so "medico" matches "Médico"; an empty
            // filter matches every entry, since Contains of an empty string is true.
            autoSuggestBox.ItemsSource = _puntosCorteViewModel.Categorias.Where(x => StringHelper.RemoveDiacritics(x.ToLower()).Contains(StringHelper.RemoveDiacritics(textFilter.ToLower()))).ToList();
        }

        private void CmbCategorias_QuerySubmitted(object sender, AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            // A submit without a chosen suggestion leaves the previous selection unchanged, so
            // only picked suggestions become selections.
            if (e.ChosenSuggestion == null)
                return;

            _puntosCorteViewModel.CategoriaSelected = e.ChosenSuggestion.ToString();
        }

        private void CmbTurnos_TextChanged(object sender, AutoSuggestBoxTextChangedEventArgs e)
        {
            AutoSuggestBox autoSuggestBox = (AutoSuggestBox)sender;

            string textFilter = autoSuggestBox.Text;

            // Same filtering as for categories, applied to the track list.
            autoSuggestBox.ItemsSource = _puntosCorteViewModel.Turnos.Where(x => StringHelper.RemoveDiacritics(x.ToLower()).Contains(StringHelper.RemoveDiacritics(textFilter.ToLower()))).ToList();
        }

        private void CmbTurnos_QuerySubmitted(object sender, AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            if (e.ChosenSuggestion == null)
                return;

            _puntosCorteViewModel.TurnoSelected = e.ChosenSuggestion.ToString();
        }
    }
}
