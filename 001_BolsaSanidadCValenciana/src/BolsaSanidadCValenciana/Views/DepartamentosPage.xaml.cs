/*
 * Code-behind for the departments page: the constructor binds a new view model for the XAML and
 * logs an analytics event, each appearance resets and loads ads and shows one once loaded, and
 * back presses are swallowed.
 */
using BolsaSanidadCVXamarin.Ad;
using BolsaSanidadCValenciana.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BolsaSanidadCValenciana.Analytics;

namespace BolsaSanidadCValenciana.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DepartamentosPage : ContentPage
    {
        private readonly DepartamentosViewModel _departamentosViewModel;

        public DepartamentosPage()
        {
            InitializeComponent();
			Title = " DEPARTAMENTOS";
			_departamentosViewModel = new DepartamentosViewModel();
            // Bindings in the XAML, such as DepartamentosGrouped, resolve against this view model.
            BindingContext = _departamentosViewModel;
            DependencyService.Get<IAnalyticsService>().LogEvent("Departamentos");
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
            AdManager.Reset();
            AdManager.Instance.LoadAds();
            AdManager.Instance.AdLoaded += async (sender, e) =>
            {
                await AdManager.Instance.ShowAd("Departamentos");
            };
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }
    }
}
