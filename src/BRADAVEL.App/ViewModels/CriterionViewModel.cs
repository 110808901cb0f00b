/*
 * Wraps a Criterion for selection lists; the empty constructor lets callers fill fields.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.ViewModels
{
    public class CriterionViewModel : RequirementFamilyMemberViewModel<Criterion>
    {
        public CriterionViewModel(Criterion model) : base(model)
        {
        }

        public CriterionViewModel()
        {
        }
    }
}
