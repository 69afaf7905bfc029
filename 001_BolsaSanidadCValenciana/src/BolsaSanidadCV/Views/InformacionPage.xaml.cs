/*
 * Loads the information screen's layout, sets its title and logs a view event; each of three
 * buttons copies its fixed form link to the clipboard.
 */
using System;
using BolsaSanidadCValenciana.Analytics;
using Xamarin.Forms;

namespace BolsaSanidadCV.Views
{
    public partial class InformacionPage : ContentPage
    {
        public InformacionPage()
        {
            InitializeComponent();
            Title = " INFO DE INTERES";
            // Logged once per page construction.
            DependencyService.Get<IAnalyticsService>().LogEvent("InfoInteres");
        }

        /// <summary>
        /// Copied text must match the link shown in the XAML label above this button.
        /// </summary>
        public async void OnCopiarSolicitudClicked(object sender, EventArgs e)
        {
            await Xamarin.Essentials.Clipboard.SetTextAsync("https://www.san.gva.es/es/web/recursos-humans/activacion-o-desactivacion-de-bolsa");
        }
        public async void OnCopiarSolicitudModDatosClicked(object sender, EventArgs e)
        {
            await Xamarin.Essentials.Clipboard.SetTextAsync("https://www.san.gva.es/es/web/recursos-humans/consulta-situacion-listas");
        }
        public async void OnCopiarSolicitudContratosCortaDuracionParcial(object sender, EventArgs e)
        {
            await Xamarin.Essentials.Clipboard.SetTextAsync("https://www.san.gva.es/es/web/recursos-humans/corta-duracion-o-tiempo-parcial");
        }

        /// <summary>
        /// Returning true consumes the back press, so hardware back does not leave this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
