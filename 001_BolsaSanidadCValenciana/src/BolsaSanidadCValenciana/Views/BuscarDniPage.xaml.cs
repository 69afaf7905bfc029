/*
 * Drives the official consultation page inside an embedded web view as a four-step sequence,
 * counted by its Navigated events, to reach the ID and surname lookup and show only its captcha
 * area. After the user submits, the returned page HTML is decoded and handed to
 * FichaPersonalScraper. A found record is stored as JSON in the application properties under
 * "fichaPersonal" and the main menu opens; an empty or failed lookup reloads the page and resets
 * the counter. Guests skip the lookup with a generated name, and a saved record skips it at
 * start-up.
 */
using Xamarin.Forms;
using BolsaSanidadCValenciana.Analytics;
using BolsaSanidadCValenciana.Entity;
using BolsaSanidadCValenciana.Modals;
using BolsaSanidadCValenciana.Scraper;
using System.Linq;
using System;
using Newtonsoft.Json;
using BolsaSanidadCV.Scraper;
using BolsaSanidadCValenciana.ViewModels;
using System.Text.RegularExpressions;

namespace BolsaSanidadCValenciana.Views
{
    public partial class BuscarDniPage : ContentPage
    {
        /// <summary>
        /// Bound as the page's context; its Apellido and Identificacion are filled from a found
        /// record and emptied again before the menu opens.
        /// </summary>
        readonly BuscarDniViewModel _buscarDniViewModel;
        /// <summary>
        /// Counts Navigated events since the web view was last loaded. Each value from 1 to 4
        /// selects one step in recaptchaView_Navigated, and values above 4 do nothing. It is reset
        /// to 0 together with reloading Source, so the next load counts as step 1 again.
        /// </summary>
        private int contador = 0;

        public BuscarDniPage()
        {
            InitializeComponent();

            Title = "Consulta";
            
            _buscarDniViewModel = new BuscarDniViewModel();
            BindingContext = _buscarDniViewModel;

            //Google Analytics
            DependencyService.Get<IAnalyticsService>().LogEvent("BuscarDNI");

            // A record saved by an earlier lookup sends the user straight to the main menu. This
            // call is not awaited, so the constructor still goes on to load the web view.
            if (Application.Current.Properties.ContainsKey("fichaPersonal") && Application.Current.Properties["fichaPersonal"] != null)
            {
                Navigation.PushModalAsync(new Views.MasterDetailPage.RootPage());
            }

            recaptchaView.Scale = 0.8;

            // Setting Source starts the first load, whose Navigated event becomes step 1.
            recaptchaView.Source = "https://www.san.gva.es/es/web/recursos-humans/consultas";           
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The loading popup stays up until step 3 reveals the captcha or step 4 reaches an
            // outcome. Once the captcha is shown, as on returning from the official web page,
            // nothing would hide it, so it is not shown.
            if (!recaptchaView.IsVisible)
                DependencyService.Get<IModalPopup>().Show("Cargando..");
        }

        public async void OnInvitadoClicked(object sender, EventArgs e)
        {
            // Properties.Add throws on a duplicate key, so the guest flag and name are written
            // only the first time. Later guest entries reuse the stored name.
            if (!Application.Current.Properties.ContainsKey("invitado"))
            {
                Application.Current.Properties.Add("invitado", true);

                Random random = new Random();

                // Generar un número aleatorio entre 1 y 100000 (100000 es exclusivo)
                int randomNumber = random.Next(1, 100000);

                Application.Current.Properties.Add("invitadoName", $"Invitado_{randomNumber}");
            }

            await Application.Current.SavePropertiesAsync();

            _buscarDniViewModel.Apellido = string.Empty;
            _buscarDniViewModel.Identificacion = string.Empty;

            await Navigation.PushModalAsync(new Views.MasterDetailPage.RootPage());
        }

        async void recaptchaView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            // Each completed load advances the step. The form submissions in steps 1 and 2 each
            // trigger a new load, which fires this handler again.
            contador++;

            // The returned instance value is spliced into the portlet form element ids that steps
            // 1 and 2 submit.
            var instance = await SettingsScraper.GetInstance();

            if (contador == 1)
            {
                //Navegacion a la lista abierta de la bolsa                               

                var jscript = $"javascript:document.getElementById('_es_gva_san_BolsaPortlet_INSTANCE_{instance}_formListaOp').submit();";
                await ((WebView)sender).EvaluateJavaScriptAsync(jscript);
            }
            if (contador == 2)
            {
                //Navegacion a la búsqueda de dni filtrando por dni y apellido
               
                var jscript = $"javascript:document.getElementById('_es_gva_san_BolsaPortlet_INSTANCE_{instance}_formConsDniApellido').submit();";
                await ((WebView)sender).EvaluateJavaScriptAsync(jscript);
            }
            // Step 3 hides every element and then re-shows three things: the first table with its
            // ancestors and contents, every iframe with its ancestors, and only the first child of
            // the .g-recaptcha container. Textareas stay hidden, so the user sees just the lookup
            // fields and the captcha.
            if (contador == 3)
            {
                //Ocultar parte del recaptcha
                var jscript = @"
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
    
                                // Encuentra la primera tabla en el documento y la hace visible junto con sus ancestros
                                var tableToShow = document.querySelector('table');
                                if (tableToShow) {
                                    makeElementAndAncestorsVisible(tableToShow);
      
                                    // También hace visibles todos los elementos internos de la tabla
                                    tableToShow.querySelectorAll('*').forEach(function(el) {
                                    el.style.display = ''; // Restablece a la visualización predeterminada
                                    });
                                } else {
                                    console.warn('Tabla no encontrada');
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

                await ((WebView)sender).EvaluateJavaScriptAsync(jscript);


                jscript = "document.documentElement.outerHTML";
                var response = await ((WebView)sender).EvaluateJavaScriptAsync(jscript);

                DependencyService.Get<IModalPopup>().Hidden();
                // The web view is shown only at this point. When the user submits, Navigating
                // hides it again, and the load that follows becomes step 4.
                recaptchaView.IsVisible = true;
            }
            if (contador == 4)
            {
                //Validacion de que el recaptcha devolvio respuesta

                var jscript = "document.documentElement.outerHTML.toString()";
                // Step 4 runs on the page loaded after the user submitted the form and the
                // captcha. Reading and unescaping the page fails into the same catch as the
                // scraping.
                try
                {
                    var pageSource = await ((WebView)sender).EvaluateJavaScriptAsync(jscript);
                    var resultado = ConvertUnicodeToString(pageSource);
                    resultado = Regex.Unescape(resultado);
                    resultado = resultado.Replace("\"", "'");

                    DependencyService.Get<IModalPopup>().Show("Cargando..");
                    FichaPersonal ficha = await FichaPersonalScraper.GetFichaPersonal(resultado);

                    // A null record sends the user back to the start: after the alert, the page is
                    // reloaded and contador is set to 0. The loading popup is shown again and
                    // stays until step 3 reveals the captcha.
                    if (ficha == null)
                    {
                        DependencyService.Get<IModalPopup>().Hidden();

                        await base.DisplayAlert("Atención", "Has introducido tus datos incorrectamente o tienes menos de 1 punto en la bolsa. Consúltalo en la web de la conselleria.", "Ok");

                        recaptchaView.Source = "https://www.san.gva.es/es/web/recursos-humans/consultas";   
                        DependencyService.Get<IModalPopup>().Show("Cargando...");

                        recaptchaView.IsVisible = false;
                        contador = 0;
                        return;
                    }

                    if (ficha != null)
                    {
                        // Add would throw on an existing key, so an earlier record is overwritten
                        // through the indexer. The record is kept as a JSON string.
                        if (!Application.Current.Properties.ContainsKey("fichaPersonal"))
                        {
                            Application.Current.Properties.Add("fichaPersonal", JsonConvert.SerializeObject(ficha));
                        }
                        else
                        {
                            Application.Current.Properties["fichaPersonal"] = JsonConvert.SerializeObject(ficha);
                        }

                        _buscarDniViewModel.Apellido = ficha.Apellido;
                        _buscarDniViewModel.Identificacion = ficha.Dni;
                    }

                    // Persists the stored record so the constructor's start-up check finds it on a
                    // later launch.
                    await Application.Current.SavePropertiesAsync();

                    DependencyService.Get<IModalPopup>().Hidden();

                    _buscarDniViewModel.Apellido = string.Empty;
                    _buscarDniViewModel.Identificacion = string.Empty;

                    await Navigation.PushModalAsync(new Views.MasterDetailPage.RootPage());

                }
                catch (Exception ex)
                {
                    // Any exception from scraping or saving takes the same reset path as a null
                    // record, but shows a generic error message instead.
                    DependencyService.Get<IModalPopup>().Hidden();

                    await base.DisplayAlert("Error", $"Se ha producido un error al consultar los datos que ha introducido", "Ok");

                    recaptchaView.Source = "https://www.san.gva.es/es/web/recursos-humans/consultas";
                    DependencyService.Get<IModalPopup>().Show("Cargando...");

                    recaptchaView.IsVisible = false;
                    contador = 0;
                }
            }
        }

        public static string ConvertUnicodeToString(string input)
        {
            string output = Regex.Replace(input, @"\\u([0-9A-Fa-f]{4})", match =>
                ((char)Convert.ToInt32(match.Groups[1].Value, 16)).ToString()
            );
            return output;
        }

        void recaptchaView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Every navigation hides the page and shows the loading popup until the next step
            // decides what to reveal. This covers both the intermediate form posts and the user's
            // captcha submission.
            recaptchaView.IsVisible = false;
            DependencyService.Get<IModalPopup>().Show("Cargando..");
        }

        async void OnNavegacionWebOficialGAVClicked(object sender, EventArgs e)
        {
            // Opens the official website page modally on top of this one.
            await Navigation.PushModalAsync(new NavegacionWebOficialPage());
        }      
    }
}
