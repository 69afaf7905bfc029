/*
 * Page code-behind that builds its view model and binds it, so the XAML list can show its grouped
 * entries. It also logs an analytics event and sends the back button to the root page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Views.MasterDetailPage;

namespace BolsaSanidadCValenciana.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaremacionProvisionalPage : ContentPage
    {
        private readonly BaremacionProvisionalViewModel _baremacionViewModel;

        public BaremacionProvisionalPage()
        {
            InitializeComponent();

            _baremacionViewModel = new BaremacionProvisionalViewModel();
            BindingContext = _baremacionViewModel;

            // Logged in the constructor, so it fires once per page instance, not on each
            // reappearance.
            DependencyService.Get<IAnalyticsService>().LogEvent("BaremacionesProvisional");
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override bool OnBackButtonPressed()
        {
            Navigation.PushModalAsync(new RootPage());

            // Returning true stops the platform's default back navigation; the modal push above is
            // not awaited.
            return true;
        }
    }
}
