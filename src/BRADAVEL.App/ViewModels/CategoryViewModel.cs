/*
 * Wraps a Category for selection lists; the empty constructor lets callers fill fields.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.ViewModels
{
    public class CategoryViewModel : RequirementFamilyMemberViewModel<Category>
    {
        public CategoryViewModel(Category model) : base(model)
        {
        }

        public CategoryViewModel()
        {
        }
    }
}
