using BRADAVEL.App.Views.QuestionViewCell;
using Xamarin.Forms;

namespace BRADAVEL.App.Helpers
{
    /// <summary>
    /// Every merge conflict (a MergeQuestionViewModel) is shown with the merge cell.
    /// </summary>
    public class MergeQuestionDataTemplateSelector : DataTemplateSelector
    {
        private static readonly DataTemplate MergeTemplate = new DataTemplate(typeof(MergeQuestionViewCell));

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return MergeTemplate;
        }
    }
}
