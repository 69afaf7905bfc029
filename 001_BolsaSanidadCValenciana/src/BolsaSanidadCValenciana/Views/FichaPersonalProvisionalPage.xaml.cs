/*
 * Reads the saved search from the app properties, looks up the matching provisional record by
 * upper-cased, trimmed ID number and surname, and binds it through a view model. It then logs a
 * view event. The back button pushes the root page modally.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Scraper;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.ViewModels;
using Newtonsoft.Json;

namespace BolsaSanidadCValenciana.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FichaPersonalProvisionalPage : ContentPage
	{
        private readonly FichaPersonalProvisionalViewModel _fichaPersonalViewModel;

		public FichaPersonalProvisionalPage ()
		{
			InitializeComponent ();

            // The properties indexer throws if no entry is stored under this key. A null ID number
            // or surname in the saved search fails at the ToUpper call on the next line. A failed
            // lookup (offline, or no record) gives null and the page shows an empty record.
            FichaPersonal fichaPersonalSearch = JsonConvert.DeserializeObject<FichaPersonal>(Application.Current.Properties["fichaPersonal"].ToString());
            FichaPersonal fichaPersonal = AsyncHelper.RunSync(() => FichaPersonalScraper.GetFichaPersonal(fichaPersonalSearch.Dni.ToUpper().Trim(), fichaPersonalSearch.Apellido.ToUpper().Trim(), false)) ?? new FichaPersonal();

            _fichaPersonalViewModel = new FichaPersonalProvisionalViewModel(fichaPersonal);
            BindingContext = _fichaPersonalViewModel;

            DependencyService.Get<IAnalyticsService>().LogEvent("FichaPersonalProvisional");
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();
        }


        protected override bool OnBackButtonPressed()
        {
            Navigation.PushModalAsync(new MasterDetailPage.RootPage());
            // Returning true marks the press as handled, so the default back navigation does not
            // also run. The modal push above is not awaited.
            return true;
        }
    }
}
