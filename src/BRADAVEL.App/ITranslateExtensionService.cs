namespace BRADAVEL.App
{
    /// <summary>
    /// Service used by TranslateExtension to retrieve translations
    /// </summary>
    public interface ITranslateExtensionService : Xamarin.Forms.Xaml.IMarkupExtension
    {
        /// <summary>
        /// Returns the <see cref="BindingProperty.Value"/> for the <see cref="ResourceId"/>+<paramref name="suffix"/> that 
        /// this represents. Returns <see cref="DefaultValue"/> if the Resource can't be found and <see cref="IsRequired"/> is false.
        /// If <see cref="IsRequired"/> is true then the resource must be found.
        /// </summary>
        string GetTranslation(string resourceid, string defaultValue, bool isRequired, string suffix);

        /// <summary>
        /// Returns the <see cref="BindingProperty.Value"/> for the <see cref="ResourceId"/> that 
        /// this represents. Returns <see cref="DefaultValue"/> if the Resource can't be found and <see cref="IsRequired"/> is false.
        /// If <see cref="IsRequired"/> is true then the resource must be found.
        /// </summary>
        string GetTranslation(string resourceid, string defaultValue, bool isRequired);
    }
}
