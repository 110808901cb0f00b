/*
 * Three publishing states; as a plain enum, Draft is 0 and so the default value.
 */
namespace BRADAVEL.App.Helpers
{
    public enum PublishingStatus
    {
        Draft,
        Published,
        Archived
    }
}
