/*
 * Picks a template by the post's Importante flag rather than by position: important posts get
 * UnevenTemplate and all others get EvenTemplate.
 */
using BolsaSanidadCV.Entity.Foro;
using Xamarin.Forms;

namespace BolsaSanidadCV.Templates
{
    public class AlternateColorDataTemplateSelectorForo : DataTemplateSelector
    {

        public DataTemplate EvenTemplate { get; set; }
        public DataTemplate UnevenTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The item must be a Post; anything else becomes null and the next line throws.
            var post = item as Post;
            if(post.Importante)
            {
                return UnevenTemplate;
            }

            return EvenTemplate;
        }
    }
}
