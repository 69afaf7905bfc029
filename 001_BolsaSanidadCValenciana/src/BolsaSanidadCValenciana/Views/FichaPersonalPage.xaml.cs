/*
 * Reads the applicant record saved as JSON under the "fichaPersonal" application property, binds
 * it to the page through a view model, then loads and shows an ad. The loading popup opened on
 * each appearance closes when the ad loads, when it fails, or when the record can't be read. An
 * unreadable record wipes all stored properties and returns to the ID search page.
 */
using System;
using Xamarin.Forms;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.ViewModels;
using BolsaSanidadCValenciana.Analytics;

namespace BolsaSanidadCValenciana.Views
{
    public partial class FichaPersonalPage : ContentPage
    {
        FichaPersonalViewModel _fichaPersonalViewModel;
        public FichaPersonalPage()
        {
            InitializeComponent();
            DependencyService.Get<IAnalyticsService>().LogEvent("FichaPersonal");
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<IModalPopup>().Show("Cargando..");
            try
            {
                // A missing key throws KeyNotFoundException, a null value throws on ToString, and
                // malformed JSON fails to deserialize; each ends in the catch below.
                FichaPersonal ficha = Newtonsoft.Json.JsonConvert.DeserializeObject<FichaPersonal>(Application.Current.Properties["fichaPersonal"].ToString());
                // This single record's surname is matched ignoring case, then written back
                // uppercased so later reads get the normalized value.
                if (ficha.Dni == "usuarioejemplo" && ficha.Apellido.ToUpper() == "ADMINISTRADOR") //Administrador
                {
                    ficha.Apellido = ficha.Apellido.ToUpper();
                    Application.Current.Properties["fichaPersonal"] = Newtonsoft.Json.JsonConvert.SerializeObject(ficha);
                    _fichaPersonalViewModel = new FichaPersonalViewModel(ficha);
                }
                else
                {
                    _fichaPersonalViewModel = new FichaPersonalViewModel(ficha);
                }

                Title = " FICHA PERSONAL Edición: " + _fichaPersonalViewModel.CodEdicion;
                BindingContext = _fichaPersonalViewModel;

                BolsaSanidadCVXamarin.Ad.AdManager.Reset();
                BolsaSanidadCVXamarin.Ad.AdManager.Instance.LoadAds();

                // The loading popup stays open until one of these two events fires.
                BolsaSanidadCVXamarin.Ad.AdManager.Instance.AdLoaded += async (sender, e) =>
                {
                    DependencyService.Get<IModalPopup>().Hidden();
                    await BolsaSanidadCVXamarin.Ad.AdManager.Instance.ShowAd("FichaPersonal");
                };
                BolsaSanidadCVXamarin.Ad.AdManager.Instance.AdLoadedError += (sender, e) =>
                {
                    DependencyService.Get<IModalPopup>().Hidden();
                };

            }
            catch
            {
                DependencyService.Get<IModalPopup>().Hidden();
                // Saving after clearing makes the wipe persist, so later reads won't find the bad
                // record.
                Application.Current.Properties["fichaPersonal"] = null;
                Application.Current.Properties.Clear();
                await Application.Current.SavePropertiesAsync();
                // Replacing MainPage instead of pushing leaves no page to return to.
                Application.Current.MainPage = new BuscarDniPage();
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the page can't be left that way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
