/*
 * Shows the user's employment records. The constructor binds a new view model and logs an
 * analytics event. Each time the page appears it shows a loading popup, awaits the view model's
 * data load, then starts an ad load whose success or failure hides the popup. If the data load
 * throws, the popup is hidden and an error alert is shown instead.
 */
using System;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCVXamarin.Ad;
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.Views
{
	public partial class SituacionLaboralPage : ContentPage
	{
		private readonly SituacionLaboralViewModel _situacionLaboralViewModel;
		public SituacionLaboralPage()
		{
			InitializeComponent();
			Title = " SITUACION LABORAL";
			_situacionLaboralViewModel = new SituacionLaboralViewModel();
			BindingContext = _situacionLaboralViewModel;
			DependencyService.Get<IAnalyticsService>().LogEvent("SituacionLaboral");
		}
		protected override async void OnAppearing()
		{

			base.OnAppearing();

			DependencyService.Get<IModalPopup>().Show("Cargando..");

			try
			{
				await _situacionLaboralViewModel.CargarDatos();

				AdManager.Reset();

				AdManager.Instance.LoadAds();

				// The popup stays open until one of these ad events fires; on success it is hidden
				// before the ad is shown.
				AdManager.Instance.AdLoaded += async (object sender, EventArgs e) =>
				{
					DependencyService.Get<IModalPopup>().Hidden();

					await AdManager.Instance.ShowAd("SituacionLaboral");
				};

				AdManager.Instance.AdLoadedError += (object sender, EventArgs e) =>
				{
					DependencyService.Get<IModalPopup>().Hidden();
				};
			}
			catch
			{
				DependencyService.Get<IModalPopup>().Hidden();
				await DisplayAlert("Error", "Se ha producido un error al cargar los datos", "Ok");
			}
		}

		/// <summary>
		/// Returning true consumes the hardware back press, so it does not pop this page.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			return true;
		}
	}
}
