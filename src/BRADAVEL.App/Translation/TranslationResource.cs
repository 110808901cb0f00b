using Realms;

namespace BRADAVEL.App.Translation
{
    /// <summary>
    /// One translated text: the value of a resource key in one culture.
    /// </summary>
    public class TranslationResource : RealmObject
    {
        public string ResourceKey { get; set; }

        public string CultureName { get; set; }

        public string ResourceValue { get; set; }
    }
}
