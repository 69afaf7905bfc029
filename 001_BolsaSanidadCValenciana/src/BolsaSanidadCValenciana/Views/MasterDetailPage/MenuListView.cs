/*
 * Shows the menu entries as image cells with white text on the accent background, and preselects
 * one entry depending on whether the session is a guest.
 */
using BolsaSanidadCV;
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.Views.MasterDetailPage
{
    public class MenuListView : ListView
    {
        public MenuListData MenuListData { get; set; }
        public MenuListView()
        {
            SeparatorColor = Color.Transparent;

            MenuListData = new MenuListData();

            ItemsSource = MenuListData;
            VerticalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.FromHex("#E8A93A");
            var cell = new DataTemplate(typeof(ImageCell));
            cell.SetBinding(TextCell.TextProperty, "Text");
            cell.SetValue(TextCell.TextColorProperty, Color.White);
            cell.SetBinding(ImageCell.ImageSourceProperty, "Icon");
            ItemTemplate = cell;
            // The indexes refer to the order built in MenuListData: with a personal record stored,
            // index 3 is "Ficha personal". When the guest flag is present it must be a bool, or
            // the cast throws.
            if (App.Current.Properties.ContainsKey("invitado") && (bool)App.Current.Properties["invitado"])
            {
                SelectedItem = MenuListData[2];
            }
            else
            {
                SelectedItem = MenuListData[3];
            }
        }
    }
}
