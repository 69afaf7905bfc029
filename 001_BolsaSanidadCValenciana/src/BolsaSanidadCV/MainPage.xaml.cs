/*
 * Shows a placeholder welcome label; the App constructor never picks this page as MainPage.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace BolsaSanidadCV
{
	// Learn more about making custom code visible in the Xamarin.Forms previewer
	// by visiting https://aka.ms/xamarinforms-previewer
	[DesignTimeVisible(true)]
    public partial class MainPage : ContentPage
    {
		public MainPage()
		{
			InitializeComponent();
		}
    }
}
