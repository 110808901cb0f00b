/*
 * Xamarin.Forms renderers for Label and Button that, once the native view exists, pass it to a
 * shared static helper. The helper swaps in the bundled fontawesome.ttf asset only when the text
 * is a single character at or above 0xF000, inside the Unicode private use area.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace BRADAVEL.AssessmentMobileTool.Droid.Renderers
{
    public class AwesomeLabelRenderer : LabelRenderer
    {
        public AwesomeLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            // The base call must come first so that Control is created before the helper reads its
            // text.
            base.OnElementChanged(e);

            AwesomeUtil.CheckAndSetTypeFace(Control, Context);

        }
    }

    public class AwesomeButtonRenderer : ButtonRenderer
    {
        public AwesomeButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            AwesomeUtil.CheckAndSetTypeFace(Control, Context);

        }
    }

    internal static class AwesomeUtil
    {
        public static void CheckAndSetTypeFace(TextView view, Context context)
        {
            // Empty text keeps the default font.
            if (view.Text.Length == 0)
                return; // Do nothing
            string text = view.Text;
            // Check last char
            if (text.Length > 1 || text[0] < 0xF000)
                return; // Last char is not an Icon's char code
                        // Apply the Font Awesome font
            view.Typeface = Typeface.CreateFromAsset(context.Assets, "fontawesome.ttf");
        }
    }
}
