/*
 * Code-behind for an empty sign-out page that only loads its XAML.
 */
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.Views
{
	public partial class SignOutPage : ContentPage
	{
		public SignOutPage()
		{
			InitializeComponent();
		}
	}
}
