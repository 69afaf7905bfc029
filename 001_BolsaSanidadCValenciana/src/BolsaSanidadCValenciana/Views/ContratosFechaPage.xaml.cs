/*
 * Runs a contract search page. Three suggestion boxes fill in the date, category and department
 * selections on one view model. The search button checks those selections and asks the view model
 * to load results, and tapping a result loads its points and then shows an advert. All state lives
 * in that single view model, which is also the binding context, so the list shows whatever
 * CargarDatos leaves in Contratos. A value counts as selected only once the user picks a
 * suggestion.
 */
using System;
using System.Linq;
using BolsaSanidadCV.Helpers;
using BolsaSanidadCV.Services;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.ViewModels;
using dotMorten.Xamarin.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Ad = BolsaSanidadCVXamarin.Ad;


namespace BolsaSanidadCValenciana.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContratosFechaPage 
    {
        /// <summary>
        /// The page's only view model. It is created in the constructor and read by every handler,
        /// so selections persist between searches while the page lives.
        /// </summary>
        private readonly ContratosFechaViewModel _contratosFechaViewModel;

        public ContratosFechaPage()
        {
            InitializeComponent();
            Title = " BUSCADOR CONTRATOS";
            _contratosFechaViewModel = new ContratosFechaViewModel();
            BindingContext = _contratosFechaViewModel;
            // Subscribed once here, not on each appearance, so one tap loads once. On a tap, the
            // selected item is cast to Contratacion and its points are loaded through the view
            // model. The returned object replaces ContratoSelected. The loading popup shown first
            // stays up until the advert either loads or fails.
            lstContratos.ItemSelected += async (sender, e) =>
            {
                DependencyService.Get<IModalPopup>().Show("Cargando..");
                var contratoSeleccionado = (BolsaSanidadCValenciana.Entity.Contratacion)e.SelectedItem;
                var contratacionSeleccionada = await this._contratosFechaViewModel.CargarPuntosContratoSelected(contratoSeleccionado);
                _contratosFechaViewModel.ContratoSelected = contratacionSeleccionada;

                // The ad manager is reset before loading. Whichever of AdLoaded or AdLoadedError
                // fires hides the popup.
                Ad.AdManager.Reset();
                Ad.AdManager.Instance.LoadAds();
                Ad.AdManager.Instance.AdLoaded += async (sender1, e1) =>
                {
                    DependencyService.Get<IModalPopup>().Hidden();
                    await Ad.AdManager.Instance.ShowAd("ContratosFecha");
                };
                Ad.AdManager.Instance.AdLoadedError += (sender2, e2) => { DependencyService.Get<IModalPopup>().Hidden(); };
                
            };
            // Logged once per page instance, not on each appearance.
            DependencyService.Get<IAnalyticsService>().LogEvent("ContratosFecha");
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the hardware back button does not pop
        /// this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            BindingContext = _contratosFechaViewModel;
        }

        public async void OnBuscarClicked(object sender, EventArgs e)
        {
            // The checks run in the order date, department, category. The first empty value shows
            // its alert and stops the search, so only one message appears per tap.
            if (string.IsNullOrEmpty(this._contratosFechaViewModel.FechaSelected))
            {
                await this.DisplayAlert("Atención", "La fecha es obligatoria", "Ok");
                return;
            }
            if (string.IsNullOrEmpty(this._contratosFechaViewModel.DepartamentoSelected))
            {
                await this.DisplayAlert("Atención", "El departamentos es obligatorio", "Ok");
                return;
            }
            if (string.IsNullOrEmpty(this._contratosFechaViewModel.CategoriaSelected))
            {
                await this.DisplayAlert("Atención", "La categoría es obligatoria", "Ok");
                return;
            }

            DependencyService.Get<IModalPopup>().Show("Cargando..");

            try
            {
                await this._contratosFechaViewModel.CargarDatos();
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Error", "Se ha producido un error al cargar los datos", "Ok");
                
                // The failure is recorded with the selected department and category. The message
                // joins the inner exception's text when there is one, for example "Timeout -
                // Socket closed".
                ErrorService.CreateError(
                    "ContratosFechaPage", 
                    _contratosFechaViewModel.DepartamentoSelected, 
                    _contratosFechaViewModel.CategoriaSelected,
                    string.Empty,
                    ex.Message + " - " +
                    (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
            // Reached after both a successful load and a caught failure, because the catch does
            // not rethrow, so the popup is closed in both cases.
            DependencyService.Get<IModalPopup>().Hidden();

        }

        /// <summary>
        /// Both the entry and the typed text are lowercased and passed through RemoveDiacritics
        /// before a substring test, so a match may appear anywhere in the entry. Empty text lists
        /// every entry, since Contains with an empty string is true. The department and date boxes
        /// use the same filter.
        /// </summary>
        private void CmbCategorias_TextChanged(object sender, AutoSuggestBoxTextChangedEventArgs e)
        {
            var control = (AutoSuggestBox)sender;
            var textFilter = control.Text;
            control.ItemsSource = this._contratosFechaViewModel.Categorias
                .Where(x => x.ToLower().RemoveDiacritics().Contains(textFilter.ToLower().RemoveDiacritics()))
                .ToList();
        }

        private void CmbCategorias_QuerySubmitted(object sender, AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            // A submit without a chosen suggestion leaves the previous category untouched, so
            // typed text alone never becomes a search filter.
            if (e.ChosenSuggestion == null) return;
            this._contratosFechaViewModel.CategoriaSelected = e.ChosenSuggestion.ToString();
        }


        private void CmbDepartamentos_TextChanged(object sender, AutoSuggestBoxTextChangedEventArgs e)
        {
            var control = (AutoSuggestBox)sender;
            var textFilter = control.Text;
            control.ItemsSource = this._contratosFechaViewModel.Departamentos
                .Where(x => x.ToLower().RemoveDiacritics().Contains(textFilter.ToLower().RemoveDiacritics()))
                .ToList();
        }

        private void CmbDepartamentos_QuerySubmitted(object sender, AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            // Same rule as for categories: only a picked suggestion replaces the department.
            if (e.ChosenSuggestion == null) return;
            this._contratosFechaViewModel.DepartamentoSelected = e.ChosenSuggestion.ToString();
        }


        private void CmbFecha_TextChanged(object sender, AutoSuggestBoxTextChangedEventArgs e)
        {
            var control = (AutoSuggestBox)sender;
            var textFilter = control.Text;
            // Dates are matched as plain strings, so partial text such as "03" lists every date
            // containing it.
            control.ItemsSource = this._contratosFechaViewModel.Fechas
                .Where(x => x.ToLower().RemoveDiacritics().Contains(textFilter.ToLower().RemoveDiacritics()))
                .ToList();
        }

        private void CmbFecha_QuerySubmitted(object sender, AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            // Only a picked suggestion sets the date; the search button rejects the search until
            // one is chosen.
            if (e.ChosenSuggestion == null) return;
            this._contratosFechaViewModel.FechaSelected = e.ChosenSuggestion.ToString();
        }
    }
}
