/*
 * Two placements, Start or End, for where an icon sits.
 */
namespace BRADAVEL.App.Controls
{
    public enum IconPosition
    {
        Start,
        End,
    }
}
