// Stand-in for Realms.Realm and Realms.Transaction (Realm .NET SDK), written from the app's calls
// (Data/DbContext.cs, Data/DbContextFactory.cs, Data/RealmMigrations.cs, the view models). A Realm
// is a handle on the store of its configuration's file: every handle for the same path sees the
// same objects. Each committed write saves the whole store to that file, and the first
// GetInstance of a process loads it, so data survives a restart.
using System;
using System.Linq;

namespace Realms
{
    public sealed class Realm : IDisposable
    {
        internal Realm(RealmStore store)
        {
            Store = store;
        }

        internal RealmStore Store { get; }

        /// <summary>Opens the store of the configuration's file (loading and, when its schema
        /// version is lower, migrating it the first time) and returns a handle on it.</summary>
        public static Realm GetInstance(RealmConfigurationBase config = null)
        {
            return new Realm(RealmStore.Open(config ?? new RealmConfiguration()));
        }

        /// <summary>Rewrites the configuration's file from the store.</summary>
        public static bool Compact(RealmConfigurationBase config = null)
        {
            GetInstance(config).Write(() => { });
            return true;
        }

        /// <summary>Stores obj and every unmanaged RealmObject it links. An object whose primary
        /// key is already stored is rejected, or replaces the stored one when update is true.</summary>
        public T Add<T>(T obj, bool update = false)
            where T : RealmObject
        {
            InWrite(() => Store.Add(obj, update, this));
            return obj;
        }

        /// <summary>The object of type T with this primary key, or null.</summary>
        public T Find<T>(string primaryKey)
            where T : RealmObject
        {
            return (T)Store.Find(typeof(T), primaryKey);
        }

        /// <summary>A query over the stored objects of type T; each run reads the current store.</summary>
        public IQueryable<T> All<T>()
            where T : RealmObject
        {
            return new EnumerableQuery<T>(Store.All<T>());
        }

        /// <summary>Deletes the object; links to it from other objects are dropped.</summary>
        public void Remove(RealmObject obj)
        {
            InWrite(() => Store.Remove(obj));
        }

        public void RemoveAll<T>()
            where T : RealmObject
        {
            InWrite(() => Store.RemoveAll(typeof(T)));
        }

        public bool IsInTransaction => Store.InWriteOnCurrentThread;

        /// <summary>Starts a write transaction; waits while another thread holds one on the same store.</summary>
        public Transaction BeginWrite()
        {
            Store.BeginWrite(this);
            return new Transaction(Store);
        }

        /// <summary>Runs action in a write transaction, committed when it returns and rolled back
        /// when it throws.</summary>
        public void Write(Action action)
        {
            using (var transaction = BeginWrite())
            {
                action();
                transaction.Commit();
            }
        }

        /// <summary>Releases the handle. The store stays open, so objects read through it keep
        /// their data and every write has already been saved.</summary>
        public void Dispose()
        {
        }

        /// <summary>A change made outside a transaction runs in one of its own.</summary>
        private void InWrite(Action change)
        {
            if (Store.InWriteOnCurrentThread)
                change();
            else
                Write(change);
        }
    }

    public class Transaction : IDisposable
    {
        private readonly RealmStore _store;
        private bool _finished;

        internal Transaction(RealmStore store)
        {
            _store = store;
        }

        /// <summary>Makes the changes permanent and saves the store to its file.</summary>
        public void Commit()
        {
            CheckOpen();
            _store.Commit();
            _finished = true;
        }

        /// <summary>Brings every stored object back to its state at the last commit.</summary>
        public void Rollback()
        {
            CheckOpen();
            _finished = true;
            _store.Rollback();
        }

        /// <summary>Rolls back a transaction that was neither committed nor rolled back.</summary>
        public void Dispose()
        {
            if (!_finished)
                Rollback();
        }

        private void CheckOpen()
        {
            if (_finished)
                throw new InvalidOperationException("The transaction has already been committed or rolled back.");
        }
    }
}
