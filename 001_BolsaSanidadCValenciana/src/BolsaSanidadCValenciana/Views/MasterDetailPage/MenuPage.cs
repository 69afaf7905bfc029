/*
 * Builds the drawer page: a dark header strip showing the user's name, with the menu list below
 * it. The name comes from the stored personal record, the guest name or the provisional record,
 * checked in that order, so one of those properties must be set before the page is created. The
 * Menu property exposes the list so that the owning page can subscribe to taps.
 */
using BolsaSanidadCV;
using BolsaSanidadCValenciana.Entity;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.Views.MasterDetailPage
{
    public class MenuPage : ContentPage
    {
        /// <summary>
        /// Set in the constructor to a MenuListView. The tap handlers in RootPage cast its items to
        /// MenuItemExtend.
        /// </summary>
        public ListView Menu { get; set; }

        public MenuPage()
        {
            // A master page must have a Title set; a single space satisfies that without showing
            // any text.
            Title = " ";
            IconImageSource = "bar_menu";
            Menu = new MenuListView();
            Menu.RowHeight = 40;
            var topGrid = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            topGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            topGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            string nombreCompleto;
            if (App.Current.Properties.ContainsKey("fichaPersonal"))
            {
                nombreCompleto = JsonConvert.DeserializeObject<FichaPersonal>(App.Current.Properties["fichaPersonal"].ToString()).NombreCompleto;
            }
            else if (App.Current.Properties.ContainsKey("invitado") && (bool)App.Current.Properties["invitado"])
            {
                nombreCompleto = App.Current.Properties["invitadoName"].ToString();
            }
            else
            {
                // This is the last fallback, used when there is neither a record nor a guest flag.
                // The provisional record must then exist, or the property lookup throws
                // KeyNotFoundException.
                nombreCompleto = JsonConvert.DeserializeObject<FichaPersonal>(App.Current.Properties["fichaPersonalProvisional"].ToString()).NombreCompleto;
            }
            topGrid.Children.Add(
                new Label
                {
                    Text = nombreCompleto,
                    FontSize = 12,
                    FontAttributes = FontAttributes.Bold,
                    TextColor = Color.FromHex("#E8A93A"),
                    YAlign = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.Center,
                }
                , 0, 0);

            var top = new ContentView
            {
                Padding = new Thickness(17, (Device.OnPlatform(15, 5, 0)), 10, 0),
                BackgroundColor = Color.FromHex("#434959"),
                Content = topGrid
            };

            var navigationLayout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#E8A93A")
            };
            navigationLayout.Children.Add(top);
            navigationLayout.Children.Add(Menu);

            Content = navigationLayout;
        }
    }
}
