/*
 * Shows the provisional departments list by making a new view model the page's binding context and
 * logging an analytics event each time the page is built; the back button opens the root page as a
 * modal page.
 */
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.ViewModels;
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.Views
{
    public partial class DepartamentosProvisionalPage : ContentPage
    {
        private readonly DepartamentosProvisionalViewModel _departamentosViewModel;

        public DepartamentosProvisionalPage()
        {
            InitializeComponent();

            _departamentosViewModel = new DepartamentosProvisionalViewModel();
            // The XAML list binds DepartamentosGrouped and each group's Key against this view
            // model.
            BindingContext = _departamentosViewModel;

            DependencyService.Get<IAnalyticsService>().LogEvent("DepartamentosProvisional");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            Navigation.PushModalAsync(new MasterDetailPage.RootPage());
            // Returning true stops the platform's default back handling, so this page is not
            // popped.
            return true;
        }
    }
}
