/*
 * Shows the official consultation page in a WebView that stays hidden while each page loads behind
 * a "Cargando.." modal. Navigating hides the view and shows the modal. Navigated injects a script
 * that leaves only the query portlet, iframes and the first reCAPTCHA child visible, then hides
 * the modal and reveals the view. OnAppearing loads an ad, and the modal is hidden when the ad
 * loads or fails. The back button asks for confirmation before switching to BuscarDniPage.
 */
using BolsaSanidadCV.Scraper;
using BolsaSanidadCVXamarin.Ad;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Modals;
using System;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace BolsaSanidadCValenciana.Views
{
    public partial class NavegacionWebOficialPage : ContentPage
    {
        /// <summary>
        /// Incremented once per Navigated event, so it counts completed page loads.
        /// </summary>
        int contador;
        public NavegacionWebOficialPage()
        {
            InitializeComponent();
            Title = " Web Oficial GVA";

            DependencyService.Get<IAnalyticsService>().LogEvent("NavegacionWebOficial");

            // Assigning Source starts the first navigation, which raises Navigating and then
            // Navigated.
            navegacionView.Source = "https://www.san.gva.es/es/web/recursos-humans/consultas";
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            

            // Both ad event handlers below hide this modal, and so does navegacionView_Navigated.
            DependencyService.Get<IModalPopup>().Show("Cargando..");

            // Carga de la publidad
            AdManager.Reset();
            AdManager.Instance.LoadAds();

            // Asocia el evento al manejador de eventos
            AdManager.Instance.AdLoaded += async (sender, e) =>
            {
                // The loading modal is hidden before the ad is shown for this screen's name.
                DependencyService.Get<IModalPopup>().Hidden();

                // Muestra la publicidad cuando ya ha sido descargada
                await AdManager.Instance.ShowAd("NavegacionWebOficial");
            };

            AdManager.Instance.AdLoadedError += (sender, e) =>
            {
                DependencyService.Get<IModalPopup>().Hidden();
            };
        }


        private async void navegacionView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            contador++;

            // Awaited so the script below runs only after this call completes.
            await BolsaSanidadCV.Scraper.SettingsScraper.GetInstance();

            // The script first sets display none on every element. It then clears display on the
            // portlet with the fixed id, on its ancestors and on all its descendants, and on every
            // iframe and its ancestors. Inside .g-recaptcha it hides each direct child after the
            // first, but only when there are at least two; with three children, indexes 1 and 2
            // are hidden. Textareas are hidden last, so this step overrides the earlier restore
            // and even textareas inside the portlet end up hidden.
            string script = @"
                                function showOnlyFirstTableAndIframesWithDisplay() {
                                // Oculta todos los elementos estableciendo su display como 'none'
                                document.querySelectorAll('*').forEach(function(el) {
                                    el.style.display = 'none';
                                });
    
                                // Función para hacer visible un elemento y todos sus ancestros
                                function makeElementAndAncestorsVisible(element) {
                                    while (element && element !== document) {
                                    element.style.display = ''; // Restablece a la visualización predeterminada
                                    element = element.parentNode;
                                    }
                                }
    
                                var item = document.getElementById('portlet_es_gva_san_BolsaPortlet_INSTANCE_MOrmbf5NqRpX');
                                if (item) {
                                    makeElementAndAncestorsVisible(item);
      
                                    // También hace visibles todos los elementos internos de la tabla
                                    item.querySelectorAll('*').forEach(function(el) {
                                    el.style.display = ''; // Restablece a la visualización predeterminada
                                    });
                                } else {
                                    console.warn('Item no encontrado');
                                }
    
                                // Encuentra todos los iframes en el documento y los hace visibles junto con sus ancestros
                                document.querySelectorAll('iframe').forEach(function(iframe) {
                                    makeElementAndAncestorsVisible(iframe);
                                });
    
                                var recaptchaContainer = document.querySelector('.g-recaptcha');
    
                                // Verifica si el contenedor existe
                                if (recaptchaContainer && recaptchaContainer.children.length > 1) {
                                    // Itera sobre todos los elementos hijos directos del contenedor, excepto el primero, y los oculta
                                    Array.from(recaptchaContainer.children).forEach(function(child, index) {
                                    if (index > 0) { // Ignora el primer hijo
                                        child.style.display = 'none';
                                    }
                                    });
                                } else {
                                    console.warn('Contenedor .g-recaptcha no encontrado o tiene menos de 2 hijos');
                                }    
      
                                var textAreas = document.querySelectorAll('textarea');
    
                                // Itera sobre cada textarea y establece su display a 'none' para ocultarlos
                                textAreas.forEach(function(textArea) {
                                    textArea.style.display = 'none';
                                });
                                }
  
                                // Llama a la función para mostrar solo la primera tabla, iframes, y ocultar todo lo demás usando 'display'
                                showOnlyFirstTableAndIframesWithDisplay();                        
                            ";
            // The script runs on the WebView that raised the event, after its page has finished
            // loading.
            await ((WebView)sender).EvaluateJavaScriptAsync(script);

            // para leer el html de la pagina
            script = "document.documentElement.outerHTML";
            await ((WebView)sender).EvaluateJavaScriptAsync(script);

            DependencyService.Get<IModalPopup>().Hidden();
            // The view is shown only after filtering, so the unfiltered page is never visible.
            navegacionView.IsVisible = true;
        }

        private void navegacionView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // This runs on every navigation, including links followed inside the form, so each new
            // page loads hidden until Navigated filters it.
            navegacionView.IsVisible = false;
            DependencyService.Get<IModalPopup>().Show("Cargando..");
        }


        public static string ConvertUnicodeToString(string input)
        {
            return Regex.Replace(input, @"\\u([0-9A-Fa-f]{4})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        }

        /// <summary>
        /// Returns true at once to cancel the default back action. The dialog runs later on the
        /// main thread. "Sí" replaces MainPage with BuscarDniPage, dropping this page, and "No"
        /// leaves it in place.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await DisplayAlert("Confirmar", "Deseas salir de la navegación?", "Sí", "No");

                if (result == true)
                {
                    base.OnBackButtonPressed();
                    Application.Current.MainPage = new BuscarDniPage();
                }
            });

            return true;
        }
    }
}
