// Stand-in for Prism.Navigation's parameters (INavigationParameters, NavigationParameters, NavigationMode,
// GetNavigationMode), written from the app's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Navigation
{
    public enum NavigationMode
    {
        Back,
        New
    }

    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);

        /// <summary>The value first added under key, or null when there is none.</summary>
        object this[string key] { get; }
    }

    public class NavigationParameters : INavigationParameters
    {
        readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        public NavigationParameters()
        {
        }

        /// <summary>Reads "a=b&amp;c=d" (a leading "?" is allowed); keys and values are unescaped strings.</summary>
        public NavigationParameters(string query)
        {
            if (string.IsNullOrEmpty(query))
            {
                return;
            }

            foreach (var pair in query.TrimStart('?').Split('&').Where(p => p.Length > 0))
            {
                var equals = pair.IndexOf('=');
                var key = equals < 0 ? pair : pair.Substring(0, equals);
                var value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
                Add(Uri.UnescapeDataString(key), Uri.UnescapeDataString(value));
            }
        }

        internal NavigationMode Mode { get; set; } = NavigationMode.New;

        public object this[string key] => _entries.FirstOrDefault(e => e.Key == key).Value;

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        internal bool ContainsKey(string key) => _entries.Any(e => e.Key == key);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public static class INavigationParametersExtensions
    {
        /// <summary>Back when the page is shown again because the one above it was popped, otherwise New.</summary>
        public static NavigationMode GetNavigationMode(this INavigationParameters parameters)
            => (parameters as NavigationParameters)?.Mode ?? NavigationMode.New;
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);

        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware
    {
    }
}
