using System.Collections.Generic;
using BRADAVEL.App.Model;
using BRADAVEL.App.ViewModels;
using BRADAVEL.App.Views;
using Xamarin.Forms;

namespace BRADAVEL.App.Helpers
{
    /// <summary>
    /// Picks the question cell for a QuestionViewModel by its answer type (CellType). Boolean
    /// questions use the yes/no/N/A cell, phone and e-mail answers the text cell, and single
    /// select questions the picker cell (the view model fills PickerItems with the option keys
    /// for them and keeps the picked key in Value).
    /// </summary>
    public class QuestionDataTemplateSelector : DataTemplateSelector
    {
        private static readonly Dictionary<QuestionAnswerType, DataTemplate> Templates = new Dictionary<QuestionAnswerType, DataTemplate>
        {
            { QuestionAnswerType.Text, new DataTemplate(typeof(QuestionTextViewCell)) },
            { QuestionAnswerType.Phone, new DataTemplate(typeof(QuestionTextViewCell)) },
            { QuestionAnswerType.Email, new DataTemplate(typeof(QuestionTextViewCell)) },
            { QuestionAnswerType.Multiline, new DataTemplate(typeof(QuestionMultiTextViewCell)) },
            { QuestionAnswerType.Boolean, new DataTemplate(typeof(QuestionTrineanViewCell)) },
            { QuestionAnswerType.Trinean, new DataTemplate(typeof(QuestionTrineanViewCell)) },
            { QuestionAnswerType.WholeNumber, new DataTemplate(typeof(QuestionWholeNumberViewCell)) },
            { QuestionAnswerType.RealNumber, new DataTemplate(typeof(QuestionRealNumberViewCell)) },
            { QuestionAnswerType.Select, new DataTemplate(typeof(QuestionDynamicPicker)) },
            { QuestionAnswerType.Multiselect, new DataTemplate(typeof(QuestionMultiSelectViewCell)) },
            { QuestionAnswerType.Tabular, new DataTemplate(typeof(QuestionTabularViewCell)) },
            { QuestionAnswerType.Label, new DataTemplate(typeof(QuestionLabelViewCell)) },
            { QuestionAnswerType.Date, new DataTemplate(typeof(QuestionDateViewCell)) },
            { QuestionAnswerType.TimeAndDate, new DataTemplate(typeof(QuestionDateTimeViewCell)) },
            { QuestionAnswerType.DynamicPicker, new DataTemplate(typeof(QuestionDynamicPicker)) },
            { QuestionAnswerType.Autocomplete, new DataTemplate(typeof(AutofillViewCell)) }
        };

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return Templates[((QuestionViewModel)item).CellType];
        }
    }
}
