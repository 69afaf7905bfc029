/*
 * Code-behind for a page that lists reported call-up scores for a chosen category and department
 * pair. Each constructor creates the view model and makes it the binding context, so the
 * ListView's PuntosLlamamiento binding and every handler work on the same instance. The two
 * suggest boxes filter the view model's Categorias and Departamentos lists and write the picked
 * item into CategoriaSelected or DepartamentoSelected. Buscar and the subscribe and unsubscribe
 * buttons read only those two properties. Back navigation, from either the button or the hardware
 * key, pushes ForoPage modally inside a RootPage.
 */
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BolsaSanidadCV.ViewModels;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCV.FirebaseService;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCV.Helpers;
using dotMorten.Xamarin.Forms;
using BolsaSanidadCValenciana.Helpers;
using BolsaSanidadCValenciana.Scraper;
using BolsaSanidadCValenciana.Views.MasterDetailPage;


namespace BolsaSanidadCV.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ListadoPuntosLlamamientoPage : ContentPage
    {
        /// <summary>
        /// Holds the selected category and department, which are the only state the search and
        /// subscription handlers depend on.
        /// </summary>
        private readonly ListadoPuntosLlamamientoViewModel _listadoPuntosLlamamientoViewModel;
        public ListadoPuntosLlamamientoPage()
        {
            InitializeComponent();

            Title = $" PUNTOS LLAMAMIENTO";         
            _listadoPuntosLlamamientoViewModel = new ListadoPuntosLlamamientoViewModel();
            BindingContext = this._listadoPuntosLlamamientoViewModel;
            
            DependencyService.Get<IAnalyticsService>().LogEvent("PuntosLlamamiento");
            // Secondary order puts the help entry in the toolbar's overflow menu rather than
            // showing it as a primary icon.
            var help = new ToolbarItem { Text = $"Ayuda", Order = ToolbarItemOrder.Secondary, Priority = 0 };
            help.Clicked += OnAyudaClicked;
            ToolbarItems.Add(help);

        }
        
        /// <summary>
        /// Opens the page with a selection already made and loads it immediately. The boxes have no
        /// binding in the XAML, so their Text is copied from the view model by hand to show the
        /// preset values. If either argument is null or empty, Buscar shows its alert instead of
        /// loading.
        /// </summary>
        public ListadoPuntosLlamamientoPage(string categoriaSelected, string departamentoSelected)
        {
            InitializeComponent();

            Title = $" PUNTOS LLAMAMIENTO";
            _listadoPuntosLlamamientoViewModel = new ListadoPuntosLlamamientoViewModel();
            BindingContext = this._listadoPuntosLlamamientoViewModel;
            this._listadoPuntosLlamamientoViewModel.DepartamentoSelected = departamentoSelected;
            this._listadoPuntosLlamamientoViewModel.CategoriaSelected = categoriaSelected;
            cmbDepartamentos.Text = _listadoPuntosLlamamientoViewModel.DepartamentoSelected;
            cmbCategorias.Text = _listadoPuntosLlamamientoViewModel.CategoriaSelected;

            // RunSync waits for Buscar to finish before the constructor continues, so the list is
            // loaded before the toolbar is built.
            AsyncHelper.RunSync(() => Buscar());

            DependencyService.Get<IAnalyticsService>().LogEvent("PuntosLlamamiento");
            var help = new ToolbarItem { Text = $"Ayuda", Order = ToolbarItemOrder.Secondary, Priority = 0 };
            help.Clicked += OnAyudaClicked;
            ToolbarItems.Add(help);
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            
        }

        public async void OnBuscarClicked(object sender, System.EventArgs e)
        {
            await Buscar();
        }

        /// <summary>
        /// Both checks return early, so CargarDatos runs only when category and department are
        /// non-empty. The category is checked first, so with neither chosen only the category alert
        /// appears.
        /// </summary>
        public async System.Threading.Tasks.Task Buscar()
        {
            if(string.IsNullOrEmpty(_listadoPuntosLlamamientoViewModel.CategoriaSelected))
            {
                await DisplayAlert("Atención", "Debe seleccionar una categoría", "Ok");
                return;
            }

            if (string.IsNullOrEmpty(_listadoPuntosLlamamientoViewModel.DepartamentoSelected))
            {
                await DisplayAlert("Atención", "Debe seleccionar un departamento", "Ok");
                return;
            }
            
            // The loading popup covers the wait for CargarDatos and is hidden once that call
            // returns.
            DependencyService.Get<IModalPopup>().Show($"Cargando..");
            
            await _listadoPuntosLlamamientoViewModel.CargarDatos();

            DependencyService.Get<IModalPopup>().Hidden();
        }

        public async void OnAyudaClicked(object sender, System.EventArgs e)
        {
            await DisplayAlert("Información", $"Este apartado es participativo y no vinculante por la bolsa. Esta formado por la información que la comunidad proporciona a partir del registro de la app y que tu mismo puedes aportar desde el botón 'comunicar contrato'. La información aportada es anónima pero debe haber un compromiso de añadir información veraz, puede ser la tuya propia o añadir la de un compañer@", "Ok");
        }

        /// <summary>
        /// The guest block applies only when the "invitado" key exists and holds true. A missing
        /// key lets the user through to the contract form.
        /// </summary>
        private async void BtnRegistrar_Clicked(object sender, System.EventArgs e)
        {
            //Si soy invitados deshabilitados        
            if (Application.Current.Properties.ContainsKey("invitado") && (bool)Application.Current.Properties["invitado"])
            {
                await DisplayAlert("Información", $"Un usuario que ha entrado como invitado no puede registrar puntos de llamamiento.", "Ok");
                return;
            }

            //Si llego hasta aqui es que no es invitado, me voy al registro de datos
            //Para vovler necesito una pila y eso lo hace una página modal, porque es un detalle
            RootPage rootPage = new RootPage(typeof(CrearPuntosLlamamientoPage));
            await Navigation.PushModalAsync(rootPage);
        }
        
        private async void BtnAtras_Clicked(object sender, System.EventArgs e)
        {           
            RootPage rootPage = new RootPage(typeof(ForoPage));
            await Navigation.PushModalAsync(rootPage);
        }

        /// <summary>
        /// Returning true stops the default back behaviour. The page then pushes ForoPage modally,
        /// the same as BtnAtras, and RunSync waits for that push to finish.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            AsyncHelper.RunSync(() => Navigation.PushModalAsync(new RootPage(typeof(ForoPage))));
            return true;
        }

        /// <summary>
        /// Matching lowercases both sides and strips diacritics before a substring test. For
        /// example, typing "ENFER" becomes "enfer", and it matches "Enfermería" because that item
        /// reduces to "enfermeria". A new list is assigned on every text change.
        /// </summary>
        private void CmbCategorias_TextChanged(object sender, AutoSuggestBoxTextChangedEventArgs e)
        {
            // Filter the data here and set it to the ItemsSource of the AutoSuggestBox.
            var autoSuggestBox = (AutoSuggestBox)sender;
            var textFilter = autoSuggestBox.Text;
            autoSuggestBox.ItemsSource = _listadoPuntosLlamamientoViewModel.Categorias.Where(x=>StringHelper.RemoveDiacritics(x.ToLower()).Contains(StringHelper.RemoveDiacritics(textFilter.ToLower()))).ToList();
        }

        /// <summary>
        /// Only a chosen suggestion changes the selection. Text that is typed and submitted without
        /// picking an item leaves CategoriaSelected as it was, so a search can use a value
        /// different from what the box shows.
        /// </summary>
        private void CmbCategorias_QuerySubmitted(object sender, AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            // User selected an item from the suggestion list, take an action on it here.
            if (e.ChosenSuggestion != null)
            {
                // User selected an item, take an action
                _listadoPuntosLlamamientoViewModel.CategoriaSelected = e.ChosenSuggestion.ToString();
            }
        }

        /// <summary>
        /// Uses the same accent- and case-insensitive substring filter as the category box, applied
        /// to the department list.
        /// </summary>
        private void CmbDepartamentos_TextChanged(object sender, AutoSuggestBoxTextChangedEventArgs e)
        {
            // Filter the data here and set it to the ItemsSource of the AutoSuggestBox.
            var autoSuggestBox = (AutoSuggestBox)sender;
            var textFilter = autoSuggestBox.Text;
            autoSuggestBox.ItemsSource = _listadoPuntosLlamamientoViewModel.Departamentos.Where(x => StringHelper.RemoveDiacritics(x.ToLower()).Contains(StringHelper.RemoveDiacritics(textFilter.ToLower()))).ToList();
        }

        /// <summary>
        /// As with categories, free text without a chosen suggestion does not update
        /// DepartamentoSelected.
        /// </summary>
        private void CmbDepartamentos_QuerySubmitted(object sender, AutoSuggestBoxQuerySubmittedEventArgs e)
        {
            // User selected an item from the suggestion list, take an action on it here.
            if (e.ChosenSuggestion != null)
            {
                // User selected an item, take an action
                _listadoPuntosLlamamientoViewModel.DepartamentoSelected = e.ChosenSuggestion.ToString();
            }
        }
        /// <summary>
        /// The topic is "puntosllamamiento" followed by the category and then the department, all
        /// passed through StringCompression.Compress. For category "A" and department "B", that
        /// means compressing "puntosllamamientoAB". This must match BtnSuscribirse exactly or the
        /// unsubscribe targets a different topic. The success alert is shown without checking any
        /// result from Unsubscribe.
        /// </summary>
        private async void BtnDesuscribirse_Clicked(object sender, System.EventArgs e)
        {
            if(string.IsNullOrEmpty(_listadoPuntosLlamamientoViewModel.DepartamentoSelected) || string.IsNullOrEmpty(_listadoPuntosLlamamientoViewModel.CategoriaSelected))
            {
                await DisplayAlert("Información", "Debe seleccionar una categoria y departamento", "Ok");
                return;
            }

            var topicCompresor = StringCompression.Compress($"puntosllamamiento{_listadoPuntosLlamamientoViewModel.CategoriaSelected}{_listadoPuntosLlamamientoViewModel.DepartamentoSelected}");
            DependencyService.Get<IMessaging>().Unsubscribe(topicCompresor);
            await DisplayAlert("Información", "Se ha desuscrito correctamente, ya no recibirá notificaciones", "Ok");
            DependencyService.Get<IAnalyticsService>().LogEvent("Desuscribirse");
        }

        /// <summary>
        /// Builds the same compressed topic as BtnDesuscribirse_Clicked, so any change to the
        /// prefix or the field order must be made in both handlers.
        /// </summary>
        private async void BtnSuscribirse_Clicked(object sender, System.EventArgs e)
        {
            if (string.IsNullOrEmpty(_listadoPuntosLlamamientoViewModel.DepartamentoSelected) || string.IsNullOrEmpty(_listadoPuntosLlamamientoViewModel.CategoriaSelected))
            {
                await DisplayAlert("Información", "Debe seleccionar una categoria y departamento", "Ok");
                return;
            }

            var topicCompresor = StringCompression.Compress($"puntosllamamiento{_listadoPuntosLlamamientoViewModel.CategoriaSelected}{_listadoPuntosLlamamientoViewModel.DepartamentoSelected}");
            DependencyService.Get<IMessaging>().Subscribe(topicCompresor);
            await DisplayAlert("Información", "Se ha suscrito correctamente, recibirá notificaciones cuando se publiquen puntos de llamamiento para la categoría y departamento seleccionado", "Ok");
            DependencyService.Get<IAnalyticsService>().LogEvent("Suscribirse");
        }
    }
}
