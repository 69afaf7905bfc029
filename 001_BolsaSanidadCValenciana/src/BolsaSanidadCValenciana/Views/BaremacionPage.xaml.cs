/*
 * Constructor work runs once per page instance, while OnAppearing runs on every display, so the ad
 * setup is redone each time the page comes back into view.
 */
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCVXamarin.Ad;
using System;
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.Views
{
    public partial class BaremacionPage : ContentPage
    {
        private readonly BaremacionViewModel _baremacionViewModel;

        public BaremacionPage()
        {

            InitializeComponent();
            Title = " BAREMACIONES";
            _baremacionViewModel = new BaremacionViewModel();
            // The grouped ListView reads BaremacionesGrouped from this context, showing each
            // group's Key as a header and each item's TextoDisplay and Valor.
            BindingContext = _baremacionViewModel;

            DependencyService.Get<IAnalyticsService>().LogEvent("Baremaciones");

        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            AdManager.Reset();
            AdManager.Instance.LoadAds();
            AdManager.Instance.AdLoaded += async (object sender, EventArgs e) =>
            {
                // Runs only when AdLoaded is raised.
                await AdManager.Instance.ShowAd("Baremaciones");
            };
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }
    }
}
