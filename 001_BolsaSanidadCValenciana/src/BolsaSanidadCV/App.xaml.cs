/*
 * Chooses the first screen at launch and re-checks the stored profile on start and resume. The
 * constructor reads the persistent Properties dictionary. A non-null "fichaPersonal" entry or a
 * true "invitado" flag lets the pageName route pick a RootPage whose Detail shows the forum, news,
 * notifications or call-up points. Otherwise, or on any exception, the ID lookup page is shown.
 * OnStart and OnResume run the same check: when the saved profile's full name is "-", they wipe
 * all stored properties and return to the ID lookup page.
 */
using System;
using Xamarin.Forms;
using BolsaSanidadCV.Services;
using BolsaSanidadCV.Views;
using Xamarin.Forms.Xaml;
using System.Linq;
using Newtonsoft.Json;
using MarcTron.Plugin;
using Xamarin.Essentials;
using BolsaSanidadCV.Entity.Foro;
using BolsaSanidadCValenciana.Scraper;

namespace BolsaSanidadCV
{
    public partial class App : Application
    {
        public App(string pageName)
        {
            InitializeComponent();

            CrossMTAdmob.Current.UserPersonalizedAds = true;
            CrossMTAdmob.Current.SetAppMuted(true);

            try
            {
                // "invitado" is cast straight to bool, so a stored value of another type throws
                // and lands in the catch, which shows the ID lookup page.
                if ((Application.Current.Properties.ContainsKey("fichaPersonal") && Application.Current.Properties["fichaPersonal"] != null) || (Application.Current.Properties.ContainsKey("invitado") && (bool)Application.Current.Properties["invitado"]))
                {
                    // A null or empty route keeps the default RootPage. The route checks below are
                    // separate ifs, and any match replaces MainPage; a route that matches none
                    // also gets the default RootPage at the end.
                    if (string.IsNullOrEmpty(pageName))
                    {
                        MainPage = new BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage();
                    }

                    #region foro

                    if (pageName != null && pageName.Contains("Foro"))
                    {
                        // Split('/')[1] takes the text after the first slash, so "Foro/abc/def"
                        // gives "abc". A route with no slash throws into the catch.
                        string postTitle = pageName.Split('/')[1];
                        ForoService foroService = new ForoService();
                        // The post is fetched synchronously so it exists before the pages that
                        // need it are pushed.
                        Post post = AsyncHelper.RunSync<Post>(
                        () => foroService.GetPostByTitleCodified(postTitle));

                        BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage rootPage = new BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage();
                        rootPage.Detail = BolsaSanidadCValenciana.Helpers.NavigationPageHelper.CreateInstance(typeof(BolsaSanidadCV.Views.ForoPage), null);
                        // The category list goes on the stack before the post, so back navigation
                        // runs from the post to its category and then to the forum. A null post
                        // throws here and falls to the catch.
                        rootPage.Detail.Navigation.PushAsync(new BolsaSanidadCV.Views.PostForoPage(post.Category));
                        rootPage.Detail.Navigation.PushAsync(new BolsaSanidadCV.Views.ReplyForoPage(post));

                        MainPage = rootPage;
                    }

                    #endregion

                    #region noticias y notificaciones

                    // News and notifications need exact matches, unlike the forum and call-up
                    // routes, which use Contains.
                    if (pageName != null && pageName == "Noticia")
                    {
                        BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage rootPage = new BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage();
                        rootPage.Detail = BolsaSanidadCValenciana.Helpers.NavigationPageHelper.CreateInstance(typeof(BolsaSanidadCValenciana.Views.NoticiasPage), null);

                        MainPage = rootPage;
                    }

                    if (pageName != null && pageName == "Notificación")
                    {
                        BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage rootPage = new BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage();
                        rootPage.Detail = BolsaSanidadCValenciana.Helpers.NavigationPageHelper.CreateInstance(typeof(BolsaSanidadCValenciana.Views.NotificacionesPage), null);

                        MainPage = rootPage;
                    }

                    #endregion

                    if (pageName != null && pageName.Contains("Puntos Llamamiento"))
                    {
                        // Expects "Puntos Llamamiento&type&code". For "Puntos Llamamiento&A&12",
                        // boltype is "A" and bolCode is "12", passed to the page in that order.
                        // Fewer than two '&' throws into the catch.
                        string boltype = pageName.Split('&')[1];
                        string bolCode = pageName.Split('&')[2];
                        BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage rootPage = new BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage();
                        rootPage.Detail = BolsaSanidadCValenciana.Helpers.NavigationPageHelper.CreateInstance(typeof(BolsaSanidadCV.Views.ListadoPuntosLlamamientoPage), new object[] { boltype, bolCode });

                        MainPage = rootPage;
                    }

                    if (MainPage == null)
                    {
                        MainPage = new BolsaSanidadCValenciana.Views.MasterDetailPage.RootPage();
                    }
                }
                else
                {
                    MainPage = new BolsaSanidadCValenciana.Views.BuscarDniPage();
                }
            }
            catch
            {
                MainPage = new BolsaSanidadCValenciana.Views.BuscarDniPage();
            }
        }

        protected override async void OnStart()
        {
            if (!Application.Current.Properties.ContainsKey("fichaPersonal"))
                return;
            if (Application.Current.Properties["fichaPersonal"] == null)
                return;
            var fichapersonal = JsonConvert.DeserializeObject<BolsaSanidadCValenciana.Entity.FichaPersonal>(Application.Current.Properties["fichaPersonal"].ToString());
            // A full name of "-" marks the stored profile as unusable. Clear removes every key,
            // the guest flag included, and SavePropertiesAsync persists this so the next launch
            // also starts at the ID lookup page.
            if (fichapersonal != null && fichapersonal.NombreCompleto == "-")
            {
                Application.Current.Properties["fichaPersonal"] = null;
                Application.Current.Properties.Clear();
                await Current.SavePropertiesAsync();
                Application.Current.MainPage = new BolsaSanidadCValenciana.Views.BuscarDniPage();
            }
        }

        protected override void OnSleep()
        {
        }

        protected override async void OnResume()
        {
            if (!Application.Current.Properties.ContainsKey("fichaPersonal"))
                return;
            if (Application.Current.Properties["fichaPersonal"] == null)
                return;
            // Same check as OnStart, so a profile found invalid when returning from the background
            // is cleared then.
            var fichapersonal = JsonConvert.DeserializeObject<BolsaSanidadCValenciana.Entity.FichaPersonal>(Application.Current.Properties["fichaPersonal"].ToString());
            if (fichapersonal != null && fichapersonal.NombreCompleto == "-")
            {
                Application.Current.Properties["fichaPersonal"] = null;
                Application.Current.Properties.Clear();
                await Current.SavePropertiesAsync();
                Application.Current.MainPage = new BolsaSanidadCValenciana.Views.BuscarDniPage();
            }
        }
    }
}
