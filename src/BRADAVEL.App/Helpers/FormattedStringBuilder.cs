using System.Reflection;
using Xamarin.Forms;

namespace BRADAVEL.App.Helpers
{
    /// <summary>
    /// Builds a FormattedString one span at a time, each styled by a key in the application's
    /// resources.
    /// </summary>
    public class FormattedStringBuilder
    {
        private readonly FormattedString _formattedString = new FormattedString();

        /// <summary>
        /// Adds a span. A style for spans is set as the span's Style. A style for another element,
        /// such as a Label style, lends the span the values of the properties both have (font size,
        /// attributes, colours...). An unknown key leaves the span unstyled.
        /// </summary>
        public FormattedStringBuilder Span(string text, string styleKey)
        {
            var span = new Xamarin.Forms.Span { Text = text };
            var style = FindStyle(styleKey);

            if (style != null)
            {
                if (style.TargetType.IsAssignableFrom(typeof(Xamarin.Forms.Span)))
                {
                    span.Style = style;
                }
                else
                {
                    CopySetters(style, span);
                }
            }

            _formattedString.Spans.Add(span);
            return this;
        }

        public FormattedString Build()
        {
            return _formattedString;
        }

        private static Style FindStyle(string styleKey)
        {
            if (string.IsNullOrEmpty(styleKey) || Application.Current == null)
            {
                return null;
            }

            return Application.Current.Resources.TryGetValue(styleKey, out var resource) ? resource as Style : null;
        }

        /// <summary>
        /// The base style's setters go first, so the style's own values win.
        /// </summary>
        private static void CopySetters(Style style, Xamarin.Forms.Span span)
        {
            if (style.BasedOn != null)
            {
                CopySetters(style.BasedOn, span);
            }

            foreach (var setter in style.Setters)
            {
                var field = typeof(Xamarin.Forms.Span).GetField(setter.Property.PropertyName + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);

                if (field?.GetValue(null) is BindableProperty property && property.ReturnType.IsInstanceOfType(setter.Value))
                {
                    span.SetValue(property, setter.Value);
                }
            }
        }
    }
}
