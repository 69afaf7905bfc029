/*
 * Alternates two templates by position: an item at an even index of the ListView's ItemsSource
 * gets EvenTemplate and an odd index gets UnevenTemplate.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace BolsaSanidadCV.Templates
{
    public class AlternateColorDataTemplateSelector : DataTemplateSelector
    {

        public DataTemplate EvenTemplate { get; set; }
        public DataTemplate UnevenTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Requires ItemsSource to be an ObservableCollection<Category>; any other source gives
            // null here and the next line throws. Indexes 0 and 2 take EvenTemplate and 1 takes
            // UnevenTemplate; an item not in the list has IndexOf -1, and -1 % 2 is -1, so it also
            // gets UnevenTemplate.
            var items = ((ListView)container).ItemsSource as ObservableCollection<BolsaSanidadCV.Entity.Foro.Category>;
            if(items.IndexOf((BolsaSanidadCV.Entity.Foro.Category)item) % 2 != 0)
            {
                return UnevenTemplate;
            }

            return EvenTemplate;
        }
    }
}
