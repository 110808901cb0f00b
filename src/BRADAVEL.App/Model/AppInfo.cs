/*
 * Stores two Realm-persisted timestamps: when content and questionnaire versions were last
 * updated.
 */
using System;
using Realms;

namespace BRADAVEL.App.Model
{
    [Preserve(AllMembers = true)]
    public class AppInfo : RealmObject
    {
        public DateTimeOffset ContentLastUpdate { get; set; }

        public DateTimeOffset QuestionnaireVersionLastUpdate { get; set; }
    }
}
