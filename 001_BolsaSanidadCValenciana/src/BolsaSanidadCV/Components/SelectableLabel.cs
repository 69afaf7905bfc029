/*
 * Exposes text, text color, font style and font size as bindable properties, so they can be set
 * from XAML or through data binding; the class only holds these values and has no drawing code of
 * its own.
 */
using Xamarin.Forms;

namespace BolsaSanidadCV.Components
{
    public class SelectableLabel : View
    {

        /// <summary>
        /// All four properties default to OneWay binding, so changes in the source reach the
        /// control but nothing flows back.
        /// </summary>
        public static readonly BindableProperty TextProperty =
             BindableProperty.Create("Text", typeof(string), typeof(SelectableLabel),
                 defaultValue: default(string),
                 defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Black unless set.
        /// </summary>
        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create("TextColor", typeof(Color), typeof(SelectableLabel),
                defaultValue: Color.Black,
                defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty FontAttributesProperty =
             BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(SelectableLabel),
                 defaultValue: FontAttributes.None,
                 defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Defaults to -1.0 rather than to an actual size.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty =
             BindableProperty.Create("FontSize", typeof(double), typeof(SelectableLabel),
                 defaultValue: -1.0,
                 defaultBindingMode: BindingMode.OneWay);


        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public FontAttributes FontAttributes
        {
            get { return (FontAttributes)GetValue(FontAttributesProperty); }
            set { SetValue(FontAttributesProperty, value); }
        }

        /// <summary>
        /// FontSizeConverter lets XAML give named sizes such as "Large" as well as plain numbers.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set { SetValue(FontSizeProperty, value); }
        }
    }

}
