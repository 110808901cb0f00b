/*
 * Defines an Entry subclass that adds nothing of its own, so platform code can single it out.
 */
using Xamarin.Forms;

namespace BRADAVEL.App.Controls
{
    internal class BorderlessEntry : Entry
    {
        public BorderlessEntry()
        {

        }
    }
}
