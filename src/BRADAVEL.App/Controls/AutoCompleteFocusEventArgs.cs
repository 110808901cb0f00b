/*
 * Holds one settable flag that reports whether focus was gained or lost.
 */
namespace BRADAVEL.App.Controls
{
    public class AutoCompleteFocusEventArgs
    {
        /**
         * Track's focus state
         */
        public bool IsFocused { get; set; }
    }
}
