/*
 * REPLACEMENT for the AutoSuggestBox control (its package is not served here), written from what
 * the pages use: a text box that reports each change of its text, a list that offers the
 * suggestions put in ItemsSource, and the pick of one of them (or the Enter key) as a query.
 */
using System;
using System.Collections;
using Xamarin.Forms;

namespace dotMorten.Xamarin.Forms
{
    /// <summary>
    /// Text is the one store of the typed text. Edits in the inner Entry set _reason to UserInput
    /// before writing Text, and a picked list item sets it to SuggestionChosen. OnTextChanged reads
    /// the reason and resets it to ProgrammaticChange, so any other write of Text reports as
    /// programmatic. Picking an item raises SuggestionChosen, sets Text from the item's ToString,
    /// clears the list's selection, and then raises QuerySubmitted with the item.
    /// </summary>
    public enum AutoSuggestionBoxTextChangeReason
    {
        UserInput,
        ProgrammaticChange,
        SuggestionChosen
    }

    public class AutoSuggestBoxTextChangedEventArgs : EventArgs
    {
        public AutoSuggestBoxTextChangedEventArgs(AutoSuggestionBoxTextChangeReason reason) => Reason = reason;

        public AutoSuggestionBoxTextChangeReason Reason { get; }
    }

    public class AutoSuggestBoxQuerySubmittedEventArgs : EventArgs
    {
        public AutoSuggestBoxQuerySubmittedEventArgs(string queryText, object chosenSuggestion)
        {
            QueryText = queryText;
            ChosenSuggestion = chosenSuggestion;
        }

        public string QueryText { get; }

        /// <summary>The suggestion picked from the list; null when the text was submitted as typed.</summary>
        public object ChosenSuggestion { get; }
    }

    public class AutoSuggestBoxSuggestionChosenEventArgs : EventArgs
    {
        public AutoSuggestBoxSuggestionChosenEventArgs(object selectedItem) => SelectedItem = selectedItem;

        public object SelectedItem { get; }
    }

    public class AutoSuggestBox : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(AutoSuggestBox), string.Empty,
            propertyChanged: (b, o, n) => ((AutoSuggestBox)b).OnTextChanged((string)n));

        public static readonly BindableProperty PlaceholderTextProperty = BindableProperty.Create(nameof(PlaceholderText), typeof(string), typeof(AutoSuggestBox), string.Empty,
            propertyChanged: (b, o, n) => ((AutoSuggestBox)b)._entry.Placeholder = (string)n);

        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(AutoSuggestBox), null,
            propertyChanged: (b, o, n) => ((AutoSuggestBox)b)._suggestions.ItemsSource = (IEnumerable)n);

        private readonly Entry _entry = new Entry();
        private readonly ListView _suggestions = new ListView();
        private AutoSuggestionBoxTextChangeReason _reason = AutoSuggestionBoxTextChangeReason.ProgrammaticChange;

        public event EventHandler<AutoSuggestBoxTextChangedEventArgs> TextChanged;
        public event EventHandler<AutoSuggestBoxQuerySubmittedEventArgs> QuerySubmitted;
        public event EventHandler<AutoSuggestBoxSuggestionChosenEventArgs> SuggestionChosen;

        public AutoSuggestBox()
        {
            _entry.TextChanged += (s, e) =>
            {
                if (Text == e.NewTextValue)
                    return;
                _reason = AutoSuggestionBoxTextChangeReason.UserInput;
                Text = e.NewTextValue;
            };
            _entry.Completed += (s, e) => QuerySubmitted?.Invoke(this, new AutoSuggestBoxQuerySubmittedEventArgs(Text, null));
            _suggestions.ItemSelected += (s, e) =>
            {
                if (e.SelectedItem != null)
                    ChooseSuggestion(e.SelectedItem);
            };
            Content = new StackLayout { Children = { _entry, _suggestions } };
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string PlaceholderText
        {
            get => (string)GetValue(PlaceholderTextProperty);
            set => SetValue(PlaceholderTextProperty, value);
        }

        /// <summary>The suggestions offered under the text box.</summary>
        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        private void OnTextChanged(string text)
        {
            var reason = _reason;
            _reason = AutoSuggestionBoxTextChangeReason.ProgrammaticChange;
            if (_entry.Text != text)
                _entry.Text = text;
            TextChanged?.Invoke(this, new AutoSuggestBoxTextChangedEventArgs(reason));
        }

        private void ChooseSuggestion(object item)
        {
            SuggestionChosen?.Invoke(this, new AutoSuggestBoxSuggestionChosenEventArgs(item));
            _reason = AutoSuggestionBoxTextChangeReason.SuggestionChosen;
            Text = item.ToString();
            _suggestions.SelectedItem = null;
            QuerySubmitted?.Invoke(this, new AutoSuggestBoxQuerySubmittedEventArgs(Text, item));
        }
    }
}
