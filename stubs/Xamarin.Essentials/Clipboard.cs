// Stand-in for Xamarin.Essentials.Clipboard: the clipboard is kept in memory.
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        static volatile string _text;

        public static Task SetTextAsync(string text)
        {
            _text = text;
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync()
        {
            return Task.FromResult(_text);
        }
    }
}
