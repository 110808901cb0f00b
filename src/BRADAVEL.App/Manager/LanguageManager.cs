using BRADAVEL.App.Helpers;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Manager
{
    public class LanguageManager
    {
        public static LanguageManager Instance { get; } = new LanguageManager();

        private LanguageManager()
        {
        }

        /// <summary>
        /// The culture name the app is shown in: the user's, else the saved setting, else the default.
        /// </summary>
        public string GetCurrentLanguage()
        {
            return UserViewModel.Current.CultureName
                ?? SettingsHelper.Get("CultureName")?.ToString()
                ?? SettingsHelper.DefaultCultureName;
        }
    }
}
