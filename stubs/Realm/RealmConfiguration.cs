// Stand-in for the configuration classes of the Realm .NET SDK (RealmConfigurationBase,
// RealmConfiguration, Migration). A configuration names the store file; the stand-in keeps one
// in-memory store per file path and writes it to that file as JSON.
using System;
using System.IO;

namespace Realms
{
    public abstract class RealmConfigurationBase
    {
        protected RealmConfigurationBase(string optionalPath)
        {
            var path = string.IsNullOrEmpty(optionalPath) ? "default.realm" : optionalPath;
            // A relative path (or a bare file name) lives in the personal folder.
            if (!Path.IsPathRooted(path))
                path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), path);
            DatabasePath = Path.GetFullPath(path);
        }

        /// <summary>Full path of the store file.</summary>
        public string DatabasePath { get; }

        /// <summary>Version of the schema the app expects. A file stored with a lower version is
        /// migrated when it is opened.</summary>
        public ulong SchemaVersion { get; set; }
    }

    public class RealmConfiguration : RealmConfigurationBase
    {
        public delegate void MigrationCallbackDelegate(Migration migration, ulong oldSchemaVersion);

        public RealmConfiguration(string optionalPath = null)
            : base(optionalPath)
        {
        }

        /// <summary>Called inside a write transaction when the file's schema version is lower than
        /// SchemaVersion.</summary>
        public MigrationCallbackDelegate MigrationCallback { get; set; }

        /// <summary>When set, a file with a lower schema version is emptied instead of migrated.</summary>
        public bool ShouldDeleteIfMigrationNeeded { get; set; }
    }

    public class Migration
    {
        internal Migration(Realm newRealm)
        {
            NewRealm = newRealm;
        }

        /// <summary>The realm being migrated, already holding the stored objects.</summary>
        public Realm NewRealm { get; }
    }
}
