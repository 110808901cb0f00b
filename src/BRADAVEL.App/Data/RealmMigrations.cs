/*
 * Migration step for the Realm schema: when the stored schema is below 2, every QuestionResource
 * gets a new GUID id and has its Path and Base64file cleared.
 */
using Realms;
using System.Linq;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public static class RealmMigrations
    {
        /// <summary>
        /// Its signature matches Realm's migration callback, which receives the migration and the
        /// old schema version.
        /// </summary>
        public static void CallMigration(Migration migration, ulong oldSchemaVersion)
        {
            var qrs = migration.NewRealm.All<QuestionResource>();
            for (int i = 0; i < qrs.Count(); i++)
            {
                if (oldSchemaVersion < 2)
                {
                    // Edits the object in NewRealm, the copy that is kept after the migration.
                    var newObj = qrs.ElementAt(i);
                    newObj.Id = System.Guid.NewGuid().ToString();
                    newObj.Path = null;
                    newObj.Base64file = null;
                }
            }
        }
    }
}
