// Stand-in for HtmlLabel.Forms.Plugin (Xam.Plugin.HtmlLabel), which NuGet does not serve here.
// The real control is a Label whose platform renderer draws Text as HTML; the XAML uses it as a Label.
using Xamarin.Forms;

namespace LabelHtml.Forms.Plugin.Abstractions
{
    public class HtmlLabel : Label
    {
    }
}
