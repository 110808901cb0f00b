/*
 * Lets an object supply the one string that auto-complete searches match against.
 */
namespace BRADAVEL.App.Controls
{
    public interface IAutoCompleteSearchObject
    {
        string StringToSearchBy();
    }
}
