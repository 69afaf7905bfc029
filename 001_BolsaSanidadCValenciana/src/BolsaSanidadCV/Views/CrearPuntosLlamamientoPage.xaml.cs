/*
 * Collects an anonymous report of the points at a call-up and sends it. The three suggest boxes
 * filter the view model's category, department and contract-type lists as the user types and store
 * only a chosen suggestion in the view model, while points, position and date reach it through
 * bindings. On submit, required fields are checked, the view model registers the report, a message
 * goes out to other users and the report list opens as a new modal root page.
 */
using System;
using System.Linq;
using BolsaSanidadCV.FirebaseService;
using BolsaSanidadCV.Helpers;
using BolsaSanidadCV.ViewModels;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.Views.MasterDetailPage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BolsaSanidadCV.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CrearPuntosLlamamientoPage : ContentPage
    {
        /// <summary>
        /// One view model, created in the constructor, serves as both the binding source and the
        /// store for the suggest-box selections.
        /// </summary>
        private CrearPuntosLlamamientoViewModel _crearPuntosLlamamientoViewModel;

        public CrearPuntosLlamamientoPage()
        {
            InitializeComponent();

            Title = " REGISTRAR PUNTOS LLAMAMIENTO";

            _crearPuntosLlamamientoViewModel = new CrearPuntosLlamamientoViewModel();

            DependencyService.Get<IAnalyticsService>().LogEvent("CrearPuntosLlamamiento");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Points, position and date bindings resolve only from here. Because the instance is
            // reused, values entered earlier remain when the page reappears.
            BindingContext = _crearPuntosLlamamientoViewModel;
        }

        public async void OnRegistrarClicked(object sender, EventArgs e)
        {
            // Checks run in this order: department, category, contract type, points. Only the
            // first missing field is reported. Position and date are not checked, and points is
            // tested only for emptiness, not for being numeric.
            if(string.IsNullOrEmpty(_crearPuntosLlamamientoViewModel.DepartamentoSelected))
            {
                await DisplayAlert("Atención", "El departamentos es obligatorio", "Ok");
                return;
            }

            if (string.IsNullOrEmpty(_crearPuntosLlamamientoViewModel.CategoriaSelected))
            {
                await DisplayAlert("Atención", "La categoría es obligatoria", "Ok");
                return;
            }

            if (string.IsNullOrEmpty(_crearPuntosLlamamientoViewModel.TipoNombramientoSelected))
            {
                await DisplayAlert("Atención", "El tipo de contrato es obligatorio", "Ok");
                return;
            }

            if (string.IsNullOrEmpty(_crearPuntosLlamamientoViewModel.Puntos))
            {
                await DisplayAlert("Atención", "Debe introducir los puntos", "Ok");
                return;
            }


            // The popup covers the awaited registration and is hidden once it returns.
            DependencyService.Get<IModalPopup>().Show("Cargando..");

            await _crearPuntosLlamamientoViewModel.Registrar();

            DependencyService.Get<IModalPopup>().Hidden();

            // For points "12", category "Enfermería" and department "Valencia", the text is "12
            // puntos - Enfermería - Valencia". The second argument compresses "puntosllamamiento"
            // plus category plus department, so it is the same for each category-department pair.
            // The username is passed twice.
            DependencyService.Get<IMessaging>()
                    .SendPuntosLlamamiento(_crearPuntosLlamamientoViewModel.Puntos + " puntos - " + _crearPuntosLlamamientoViewModel.CategoriaSelected + " - " + _crearPuntosLlamamientoViewModel.DepartamentoSelected,
                        StringCompression.Compress("puntosllamamiento" + _crearPuntosLlamamientoViewModel.CategoriaSelected + _crearPuntosLlamamientoViewModel.DepartamentoSelected),
                        UsernameHelper.GetUsername(),
                        UsernameHelper.GetUsername(),
                        _crearPuntosLlamamientoViewModel.CategoriaSelected,
                        _crearPuntosLlamamientoViewModel.DepartamentoSelected);

            DependencyService.Get<IAnalyticsService>().LogEvent("PuntosLlamamientoRegistrado");

            // Navegamos hacia la página principal
            await Navigation.PushModalAsync(new RootPage(typeof(ListadoPuntosLlamamientoPage)));
        }

        /// <summary>
        /// Opens the report list as a new modal root, the same target used after registering.
        /// </summary>
        private async void BtnAtras_Clicked(object sender, EventArgs e)
        {
            await Navigation.PushModalAsync(new RootPage(typeof(ListadoPuntosLlamamientoPage)));
        }

        /// <summary>
        /// Returning true stops the default back navigation. The list page is pushed instead,
        /// without awaiting it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Navigation.PushModalAsync(new RootPage(typeof(ListadoPuntosLlamamientoPage)));
            return true;
        }

        /// <summary>
        /// Both each item and the typed text are lowercased and passed through
        /// StringHelper.RemoveDiacritics, then matched as a substring. Empty text matches every
        /// item, so the whole list is offered.
        /// </summary>
        private void CmbCategorias_TextChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxTextChangedEventArgs e)
        {
            var autosuggestbox = (dotMorten.Xamarin.Forms.AutoSuggestBox)sender;
            var textFilter = autosuggestbox.Text;
            autosuggestbox.ItemsSource = (from x in _crearPuntosLlamamientoViewModel.Categorias
                                          let name = StringHelper.RemoveDiacritics(x.ToLower())
                                          where name.Contains(StringHelper.RemoveDiacritics(textFilter.ToLower()))
                                          select x).ToList();
        }

        /// <summary>
        /// Only a picked suggestion sets the category. Submitting typed text without a pick, or
        /// editing after a pick, leaves the previous selection unchanged.
        /// </summary>
        private void CmbCategorias_QuerySubmitted(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            if (e.ChosenSuggestion != null)
            {
                _crearPuntosLlamamientoViewModel.CategoriaSelected = e.ChosenSuggestion.ToString();
            }
        }

        /// <summary>
        /// Filters departments with the same lowercase and RemoveDiacritics substring match as
        /// categories.
        /// </summary>
        private void CmbDepartamentos_TextChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxTextChangedEventArgs e)
        {
            var autosuggestbox = (dotMorten.Xamarin.Forms.AutoSuggestBox)sender;
            var textFilter = autosuggestbox.Text;
            autosuggestbox.ItemsSource = (from x in _crearPuntosLlamamientoViewModel.Departamentos
                                          let name = StringHelper.RemoveDiacritics(x.ToLower())
                                          where name.Contains(StringHelper.RemoveDiacritics(textFilter.ToLower()))
                                          select x).ToList();
        }

        /// <summary>
        /// As with categories, only a chosen suggestion replaces the stored department.
        /// </summary>
        private void CmbDepartamentos_QuerySubmitted(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            if (e.ChosenSuggestion != null)
            {
                _crearPuntosLlamamientoViewModel.DepartamentoSelected = e.ChosenSuggestion.ToString();
            }
        }

        /// <summary>
        /// Filters contract types the same way. This box has no x:Name, so its state is reachable
        /// only through these handlers.
        /// </summary>
        private void CmbTiposNombramiento_TextChanged(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxTextChangedEventArgs e)
        {
            var autosuggestbox = (dotMorten.Xamarin.Forms.AutoSuggestBox)sender;
            var textFilter = autosuggestbox.Text;
            autosuggestbox.ItemsSource = (from x in _crearPuntosLlamamientoViewModel.TiposNombramiento
                                          let name = StringHelper.RemoveDiacritics(x.ToLower())
                                          where name.Contains(StringHelper.RemoveDiacritics(textFilter.ToLower()))
                                          select x).ToList();
        }

        /// <summary>
        /// The contract type required on submit is set only here, from a chosen suggestion.
        /// </summary>
        private void CmbTiposNombramiento_QuerySubmitted(object sender, dotMorten.Xamarin.Forms.AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            if (e.ChosenSuggestion != null)
            {
                _crearPuntosLlamamientoViewModel.TipoNombramientoSelected = e.ChosenSuggestion.ToString();
            }
        }
    }
}
