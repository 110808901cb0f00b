/*
 * An entry with a list of suggestions that opens as the user types. Text and the inner Entry
 * mirror each other in both directions: typing writes Text, and writing Text writes the entry. The
 * _settingText flag tells the two apart, so only keystrokes rebuild and show the list.
 * ShowSuggestions rebuilds the labels from scratch on each keystroke. A tapped label goes back
 * through Text, so its value reaches both the entry and any two-way binding.
 */
using System;
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace BRADAVEL.App.Controls
{
    /// <summary>
    /// An entry with a list of the Suggestions that contain the typed text (ignoring case). Tapping
    /// one puts it in the entry; with ExecuteOnSugestionClick the entry is then completed as if
    /// the user had pressed return. Items that are IAutoCompleteSearchObject are matched and shown
    /// by StringToSearchBy, others by ToString.
    /// </summary>
    public class AutoCompleteView : ContentView
    {
        /// <summary>
        /// The change callback copies every new value into the entry, and the two-way mode sends
        /// typed text back to the bound property.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(AutoCompleteView), null, BindingMode.TwoWay, null,
                (bindable, oldValue, newValue) => ((AutoCompleteView)bindable).OnTextChanged((string)newValue));

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(nameof(Placeholder), typeof(string), typeof(AutoCompleteView), null, BindingMode.OneWay, null,
                (bindable, oldValue, newValue) => ((AutoCompleteView)bindable).TextEntry.Placeholder = (string)newValue);

        /// <summary>
        /// A new source only hides the list. It is filtered again on the next keystroke, not now.
        /// </summary>
        public static readonly BindableProperty SuggestionsProperty =
            BindableProperty.Create(nameof(Suggestions), typeof(IEnumerable), typeof(AutoCompleteView), null, BindingMode.OneWay, null,
                (bindable, oldValue, newValue) => ((AutoCompleteView)bindable)._suggestionList.IsVisible = false);

        public static readonly BindableProperty ExecuteOnSugestionClickProperty =
            BindableProperty.Create(nameof(ExecuteOnSugestionClick), typeof(bool), typeof(AutoCompleteView), false);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public IEnumerable Suggestions
        {
            get => (IEnumerable)GetValue(SuggestionsProperty);
            set => SetValue(SuggestionsProperty, value);
        }

        public bool ExecuteOnSugestionClick
        {
            get => (bool)GetValue(ExecuteOnSugestionClickProperty);
            set => SetValue(ExecuteOnSugestionClickProperty, value);
        }

        /// <summary>
        /// The inner entry. Placeholder is forwarded to it, and SendCompleted raises its Completed
        /// event.
        /// </summary>
        public Entry TextEntry { get; }

        private readonly StackLayout _suggestionList;
        /// <summary>
        /// True only while OnTextChanged writes into the entry, so the TextChanged handler can tell
        /// set text from typed text.
        /// </summary>
        private bool _settingText;

        public AutoCompleteView()
        {
            TextEntry = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand };
            _suggestionList = new StackLayout { Spacing = 0, IsVisible = false };

            TextEntry.TextChanged += (sender, e) =>
            {
                Text = e.NewTextValue;
                // Only typed text opens the list, not a value set through Text.
                if (!_settingText)
                {
                    ShowSuggestions();
                }
            };
            // Leaving the entry closes the list; it opens again on the next keystroke.
            TextEntry.Unfocused += (sender, e) => _suggestionList.IsVisible = false;

            Content = new StackLayout { Spacing = 0, Children = { TextEntry, _suggestionList } };
        }

        /// <summary>
        /// Trace when Text is set to "Paris" from code: the flag goes up, the entry's TextChanged
        /// fires, Text is set to the same value (no change), and the list stays shut. When the user
        /// types, Text changes first, and this writes back the value the entry already holds, so no
        /// event fires.
        /// </summary>
        private void OnTextChanged(string text)
        {
            _settingText = true;
            TextEntry.Text = text;
            _settingText = false;
        }

        private void ShowSuggestions()
        {
            _suggestionList.Children.Clear();

            var text = TextEntry.Text;
            // Matching is case-insensitive, but the exclusion of the current text is exact. With
            // ["Paris","Parma"], typing "par" lists both, "Paris" lists none and hides the list,
            // and "paris" still lists "Paris".
            var matches = string.IsNullOrEmpty(text) || Suggestions == null
                ? Enumerable.Empty<string>()
                : Suggestions.Cast<object>()
                    .Select(s => (s as IAutoCompleteSearchObject)?.StringToSearchBy() ?? s?.ToString())
                    .Where(s => s != null && s != text && s.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0);

            foreach (var match in matches)
            {
                var label = new Label { Text = match, Padding = new Thickness(10) };
                // Each label's command captures its own match, because the foreach variable is new
                // on each pass.
                label.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => OnSuggestionTapped(match)) });
                _suggestionList.Children.Add(label);
            }

            // No matches hides the list, so an empty box is never shown.
            _suggestionList.IsVisible = _suggestionList.Children.Count > 0;
        }

        private void OnSuggestionTapped(string suggestion)
        {
            // This goes through OnTextChanged with the flag set, so the list is not rebuilt. It is
            // then hidden.
            Text = suggestion;
            _suggestionList.IsVisible = false;

            if (ExecuteOnSugestionClick)
            {
                TextEntry.SendCompleted();
            }
        }
    }
}
