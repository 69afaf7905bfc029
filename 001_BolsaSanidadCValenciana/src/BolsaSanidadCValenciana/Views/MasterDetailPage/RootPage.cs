/*
 * Hosts the drawer menu and the content area, and switches the content when a menu entry is
 * tapped. Each page type is wrapped once in a NavigationPage and kept in MenuPages, so returning
 * to an entry shows the same instance with its navigation stack. The parameterless constructor
 * opens the guest news page or the personal record page, while the other constructor opens a given
 * page type with constructor arguments. Signing out clears all stored properties and replaces the
 * whole application page with the DNI search page.
 */
using BolsaSanidadCV;
using BolsaSanidadCV.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BolsaSanidadCValenciana.Helpers;
using BolsaSanidadCValenciana.Scraper;
using BolsaSanidadCValenciana.Views;
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.Views.MasterDetailPage
{
    public class RootPage : Xamarin.Forms.MasterDetailPage
    {
        /// <summary>
        /// Cache keyed by target page type: an entry is created on first request and reused
        /// afterwards. The cache belongs to this RootPage instance, so a new RootPage starts empty.
        /// </summary>
        Dictionary<Type, NavigationPage> MenuPages = new Dictionary<Type, NavigationPage>();
        public RootPage()
        {
            // SplitOnPortrait keeps the menu beside the content on devices that support a split
            // layout, even in portrait orientation.
            MasterBehavior = MasterBehavior.SplitOnPortrait;
            try
            {
                var menuPage = new MenuPage();
                menuPage.Menu.ItemTapped += (sender, e) =>
                {
                    AsyncHelper.RunSync(() => OnItemTapped(e.Item as MenuItemExtend));
                };

                Master = menuPage;
                if (App.Current.Properties.ContainsKey("invitado") && (bool)App.Current.Properties["invitado"])
                {
                    var noticiasPage = NavigationPageHelper.CreateInstance(typeof(NoticiasPage), null);
                    MenuPages.Add(typeof(NoticiasPage), noticiasPage);
                    Detail = noticiasPage;
                }
                else
                {
                    NavigationPage fichaPersonalPage = NavigationPageHelper.CreateInstance(typeof(FichaPersonalPage), null);
                    MenuPages.Add(typeof(FichaPersonalPage), fichaPersonalPage);
                    // Establece la página principal al ser la ficha personal
                    Detail = fichaPersonalPage;
                }
                IsGestureEnabled = true;
            }
            catch (Exception ex)
            {
                // The page is left without its content; the failure goes to the error storage.
                ErrorService.CreateError("RootPage", string.Empty, string.Empty, string.Empty, ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
        }

        public RootPage(Type page, params object[] args)
        {
            MasterBehavior = MasterBehavior.SplitOnPortrait;
            try
            {
                var menuPage = new MenuPage();
                menuPage.Menu.ItemTapped += (sender, e) =>
                {
                    AsyncHelper.RunSync(() => OnItemTapped(e.Item as MenuItemExtend));
                };

                Master = menuPage;
                // The args reach the page constructor only on this first creation. Later taps on
                // the same entry reuse the instance built here rather than building one without
                // arguments.
                if (!MenuPages.ContainsKey(page))
                {
                    MenuPages.Add(page, NavigationPageHelper.CreateInstance(page, args));
                }
                Detail = MenuPages[page];
                IsGestureEnabled = true;
            }
            catch (Exception ex)
            {
                // The page is left without its content; the failure goes to the error storage.
                ErrorService.CreateError("RootPage", string.Empty, string.Empty, string.Empty, ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
            }
        }

        /// <summary>
        /// Queues the page switch on the main thread and then closes the drawer.
        /// BeginInvokeOnMainThread only queues the work, so the delay and the IsPresented change do
        /// not wait for the switch to finish.
        /// </summary>
        async Task OnItemTapped(MenuItemExtend menu)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The comparison uses the full type name. The sign-out entry never gets a cached
                // page, because caching happens only in the else branch.
                if (menu.TargetType.FullName.Equals(typeof(SignOutPage).FullName))
                {
                    App.Current.Properties["fichaPersonal"] = null;
                    App.Current.Properties["invitado"] = null;
                    App.Current.Properties.Clear();
                    // Saving the emptied dictionary removes the record and the guest flag from
                    // persisted storage as well as from memory.
                    await App.Current.SavePropertiesAsync();
                    App.Current.MainPage = new BuscarDniPage();
                }
                else
                {
                    try
                    {
                        if (!MenuPages.ContainsKey(menu.TargetType))
                        {
                            MenuPages.Add(menu.TargetType, NavigationPageHelper.CreateInstance(menu.TargetType, null));
                        }
                        Detail = MenuPages[menu.TargetType];
                    }
                    catch (Exception ex)
                    {
                        // The old content stays; the user is told and the failure is recorded.
                        await DisplayAlert("Error", "Se ha producido un error al cargar los datos", "Ok");
                        ErrorService.CreateError("RootPage", string.Empty, string.Empty, string.Empty, menu.TargetType.Name + ": " + ex.Message + " - " + (ex.InnerException != null ? ex.InnerException.Message : string.Empty));
                    }
                }
            });
            if (Device.RuntimePlatform == "Android")
            {
                await Task.Delay(100);
            }

            IsPresented = false;
        }
    }
}
