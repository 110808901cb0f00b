/*
 * Makes the mine, theirs and merge buttons act as one choice: the tapped button takes the selected
 * style from the application resources and the other two get the unselected style.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace BRADAVEL.App.Views.QuestionViewCell
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MergeQuestionViewCell : Xamarin.Forms.ViewCell
    {

        /// <summary>
        /// Looked up on each access, so a resource replaced at runtime is picked up.
        /// </summary>
        private Style unselectedBtn => Application.Current.Resources["booleanButtonQuestion"] as Style;
        private Style selectedBtn => Application.Current.Resources["booleanButtonQuestionSelected"] as Style;

        public MergeQuestionViewCell()
        {
            InitializeComponent();
        }

        private void ChangeStyles(object sender, EventArgs e)
        {
            List<Button> buttons = new List<Button>();
            buttons.Add(mine);
            buttons.Add(theirs);
            buttons.Add(merge);

            var btn = sender as Button;
            btn.Style = selectedBtn;
            // Compared by reference, so only the tapped button is left out of the reset.
            buttons.Where(b => b != btn)
                   .ForEach(b => b.Style = unselectedBtn);
        }
    }
}
