/*
 * Contract for objects that render themselves to a string through Serialize.
 */
namespace BRADAVEL.App.Services
{
    public interface ISerializableForContent
    {
        string Serialize();
    }
}
