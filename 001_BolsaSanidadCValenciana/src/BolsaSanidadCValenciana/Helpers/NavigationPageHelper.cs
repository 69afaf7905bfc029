/*
 * Creates a page of the given type with the given constructor arguments and wraps it in a
 * NavigationPage with a fixed bar colour and white bar text. A type that is not a Page makes the
 * cast throw.
 */
using System;
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.Helpers
{
    public static class NavigationPageHelper
    {
        public static NavigationPage CreateInstance(Type type, object[] @params = null)
        {
            return new NavigationPage((Page)Activator.CreateInstance(type, @params))
            {
                BarBackgroundColor = Color.FromHex("#009FB5"),
                BarTextColor = Color.White
            };
        }
    }
}
