/*
 * Code-behind for a page where the user picks a category and a department through two suggestion
 * boxes and then loads matching results into a view model that the page's list binds to. The
 * filter handlers narrow each box's suggestions as the user types. A selection is stored in the
 * view model only when a suggestion is chosen. The search handler validates both selections, shows
 * a loading popup, awaits the view model's load, and reports failures. Each appearance rebinds the
 * view model and restarts ad loading, showing an ad once one has loaded.
 */
using BolsaSanidadCV.Services;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCV.Helpers;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCVXamarin.Ad;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BolsaSanidadCValenciana.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActivosAbajoPage : ContentPage
    {
        /// <summary>
        /// Created once per page instance, so selections and loaded results persist across
        /// re-appearances.
        /// </summary>
        private readonly ActivosAbajoViewModel _activosAbajoViewModel;

        public ActivosAbajoPage()
        {
            InitializeComponent();

            Title = " ACTIVOS POR ABAJO (MÁX. 5)";

            _activosAbajoViewModel = new ActivosAbajoViewModel();
            var ayuda = new ToolbarItem { Text = "Ayuda", Order = ToolbarItemOrder.Primary, Priority = 0 };
            ayuda.Clicked += OnAyudaClicked;
            ToolbarItems.Add(ayuda);

            DependencyService.Get<IAnalyticsService>().LogEvent("ActivosAbajo");
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button does not
            // pop this page.
            return true;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            BindingContext = _activosAbajoViewModel;

            AdManager.Reset();
            AdManager.Instance.LoadAds();

            // The handler is attached after LoadAds is called.
            AdManager.Instance.AdLoaded += async (sender, e) =>
            {
                await AdManager.Instance.ShowAd("ActivosAbajo");
            };
        }

        public async void OnBuscarClicked(object sender, EventArgs e)
        {
            // Department is checked before category, so when both are empty only the department
            // alert is shown.
            if (string.IsNullOrEmpty(_activosAbajoViewModel.DepartamentoSelected))
            {
                await DisplayAlert("Atención", "El departamentos es obligatorio", "Ok");
                return;
            }
            if (string.IsNullOrEmpty(_activosAbajoViewModel.CategoriaSelected))
            {
                await DisplayAlert("Atención", "La categoría es obligatoria", "Ok");
                return;
            }

            DependencyService.Get<IModalPopup>().Show("Cargando..");

            try
            {
                await _activosAbajoViewModel.CargarDatos();
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", "Se ha producido un error al cargar los datos", "Ok");
                // Logs the outer message joined with the inner one by " - ", e.g. "A - B", or "A -
                // " when there is no inner exception.
                ErrorService.CreateError("ActivosAbajo", _activosAbajoViewModel.DepartamentoSelected, _activosAbajoViewModel.CategoriaSelected, string.Empty, ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }

            // Runs after the try/catch, so the popup is hidden whether loading succeeded or
            // failed.
            DependencyService.Get<IModalPopup>().Hidden();
        }

        public async void OnAyudaClicked(object sender, EventArgs e)
        {
            await DisplayAlert("Información", "¿Quiéres saber quiénes están trabajando con menos puntuación que tú?", "Ok");
        }

        public void OnSelectedCategoriaIndexChanged(object sender, EventArgs e)
        {
            _activosAbajoViewModel.CargarDepartamentos();
        }

        private void CmbCategorias_TextChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxTextChangedEventArgs e)
        {
            var senderAs = (dotMorten.Xamarin.Forms.AutoSuggestBox)sender;
            string textFilter = senderAs.Text;
            // Case- and accent-insensitive substring match, rebuilt on every keystroke: typing
            // "enf" lowercases and strips accents on both sides before Contains, so "Enfermería"
            // matches.
            senderAs.ItemsSource = _activosAbajoViewModel.Categorias.Where(x => StringHelper.RemoveDiacritics(x.ToLower()).Contains(StringHelper.RemoveDiacritics(textFilter.ToLower()))).ToList();
        }

        private void CmbCategorias_QuerySubmitted(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            // ChosenSuggestion is null when the query is submitted without picking a suggestion,
            // so free typed text never becomes the selection.
            if (e.ChosenSuggestion == null)
                return;

            _activosAbajoViewModel.CategoriaSelected = e.ChosenSuggestion.ToString();
            OnSelectedCategoriaIndexChanged(sender, e);
        }

        private void CmbDepartamentos_TextChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxTextChangedEventArgs e)
        {
            var senderAs = (dotMorten.Xamarin.Forms.AutoSuggestBox)sender;
            string textFilter = senderAs.Text;
            // Same accent- and case-insensitive filter as the category box, applied to the
            // department list.
            senderAs.ItemsSource = _activosAbajoViewModel.Departamentos.Where(x => StringHelper.RemoveDiacritics(x.ToLower()).Contains(StringHelper.RemoveDiacritics(textFilter.ToLower()))).ToList();
        }

        private void CmbDepartamentos_QuerySubmitted(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            // Without a chosen suggestion the previous department selection is kept.
            if (e.ChosenSuggestion == null)
                return;

            _activosAbajoViewModel.DepartamentoSelected = e.ChosenSuggestion.ToString();
        }
    }
}
