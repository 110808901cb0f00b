/*
 * Produces localised display text for a resource ID, looked up in the translations repository
 * under the current user's culture. From XAML, ProvideValue passes the ResourceID, Default,
 * IsRequired and Suffix properties into the public overloads. Those overloads append " *" for
 * required fields and then the suffix, and all of them rely on the private lookup. A blank ID
 * gives an empty string, and a failed lookup falls back to the default text.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Prism.Ioc;
using Prism;
using BRADAVEL.App.Data;
using BRADAVEL.App.Model;
using Plugin.Media;


namespace BRADAVEL.App
{
    /// <summary>
    /// Lets XAML pass the resource ID as the unnamed first argument of the extension.
    /// </summary>
    [ContentProperty("ResourceID")]
    public class TranslateExtension : ITranslateExtensionService, IMarkupExtension
    {
        readonly ITranslationsRepository _translationsRepository;

        public string ResourceID { get; set; }
        public string Default { get; set; }
        public bool IsRequired { get; set; }
        public string Suffix { get; set; }

        public TranslateExtension()
        {
            // Each instance resolves its own repository when it is created, and Dispose releases
            // it.
            _translationsRepository = DependencyService.Resolve<ITranslationsRepository>();

        }
        public string GetTranslation(string resourceId, string defaultValue, bool isRequired = false)
        {
            if (!isRequired)
            {
                return GetTranslation(resourceId, defaultValue);
            }
            else
            {
                // If is required we append a * in the end of the string
                return GetTranslation(resourceId, defaultValue) + " *";
            }
        }

        /// <summary>
        /// The suffix goes after the required marker; for example, a value of "Name" with
        /// isRequired true and suffix ":" gives "Name *:".
        /// </summary>
        public string GetTranslation(string resourceid, string defaultValue, bool isRequired, string suffix)
        {
            return GetTranslation(resourceid, defaultValue, isRequired) + suffix;
        }

        private string GetTranslation(string resourceId, string defaultValue)
        {
            // Returns without any lookup, so a missing key never reaches the repository.
            if (string.IsNullOrWhiteSpace(resourceId))
            {
                return string.Empty;
            }

            try
            {
                // A missing entry or a null ResourceValue falls back to defaultValue, and then to
                // an empty string.
                return _translationsRepository.GetTranslation(resourceId, UserViewModel.Current.Culture.ToString())?.ResourceValue ??
                    defaultValue ?? string.Empty;
            }
            catch
            {
                // When an exception is thrown, a null default shows the resource ID itself rather
                // than an empty string.
                return defaultValue ?? resourceId;
            }


        }


        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // In C#, concatenating a null Suffix adds nothing, so Suffix can be left unset.
            return GetTranslation(ResourceID, Default, IsRequired, Suffix);
        }

        public void Dispose()
        {
            _translationsRepository?.Dispose();
        }
    }
}
