/*
 * Realm record that holds a validation type and its message text.
 */
using Realms;

namespace BRADAVEL.App.Model
{
    public class Validation:RealmObject
    {
        public string ValidationType { get; set; }
        public string ValidationMessge { get; set; }
    }
}
