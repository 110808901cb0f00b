/*
 * Holds the user's culture in a shared instance that Current creates on first read. Setting
 * CultureName also builds the matching CultureInfo. SetModel writes to Current, not to the
 * instance it is called on.
 */
using System.Globalization;

namespace BRADAVEL.App.Model
{
    public class UserViewModel : Prism.Mvvm.BindableBase
    {
        string _cultureName;

        private UserViewModel() { }

        /// <summary>
        /// Returns without changes on null or empty input. Otherwise it sets the name, which builds
        /// Culture. An unknown culture name throws CultureNotFoundException.
        /// </summary>
        public void SetModel(string culture)
        {
            if (string.IsNullOrEmpty(culture))
                return;

            UserViewModel.Current.CultureName = culture;
            UserViewModel.Current.Culture = new CultureInfo(culture);
        }

        /// <summary>
        /// Singleton pattern. Returns the singleton UserViewModel object.
        /// </summary>
        /// <value>The current singleton UserViewModel object</value>
        static public UserViewModel Current
        {
            get
            {
                // The setter can replace or clear the instance, and a cleared instance is created
                // again on the next read.
                if (current == null)
                    current = new UserViewModel();

                return current;
            }
            set
            {
                current = value;
            }
        }
        private static UserViewModel current { get; set; }

        public string CultureName {
            get {
                return _cultureName;
            }
            set {
                _cultureName = value;
                // A null name leaves Culture at its earlier value instead of clearing it.
                if (CultureName != null)
                    Culture = new CultureInfo(CultureName);
            }
        }

        public CultureInfo Culture { get; set; }
    }
}
