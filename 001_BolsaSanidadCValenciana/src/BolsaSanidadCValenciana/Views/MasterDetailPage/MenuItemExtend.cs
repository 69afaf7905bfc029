/*
 * A Xamarin.Forms MenuItem that also carries a target page type and a URL string.
 */
using System;
using Xamarin.Forms;

namespace BolsaSanidadCValenciana.Views.MasterDetailPage
{
    public class MenuItemExtend : MenuItem
    {
        public Type TargetType { get; set; }

        public string Url { get; set; }
    }
}
