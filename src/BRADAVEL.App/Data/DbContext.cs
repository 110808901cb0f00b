/*
 * Unit of work over one Realm: each method forwards directly to the wrapped Realm. Add, Update and
 * both Deletes must run inside a write transaction opened with BeginTransaction, as Repository
 * does, while AddRange opens its own write. Disposing closes the Realm that was passed in.
 */
using System.Collections.Generic;
using System.Linq;
using Realms;

namespace BRADAVEL.App.Data
{
    public class DbContext : IUnitOfWork
    {
        private bool _disposedValue;
        protected Realm RealmConnection { get; private set; }

        public DbContext(Realm connection)
        {
            RealmConnection = connection;
        }

        public TEntity Add<TEntity>(TEntity entity) where TEntity : RealmObject
        {
           // Realm only accepts Add inside an open write transaction, so callers must already hold
           // one from BeginTransaction.
           return RealmConnection.Add(entity);
        }

        public void AddRange<TEntity>(IEnumerable<TEntity> entities) where TEntity : RealmObject
        {
            // Write runs the whole loop in one transaction, so every entity commits together, and
            // the loop's Add needs no transaction of its own.
            RealmConnection.Write(() =>
            {
                foreach (var entity in entities)
                {
                    Add(entity);
                }
            });
        }

        public TEntity Get<TEntity>(string key) where TEntity : RealmObject
        {
            // Finds by primary key and returns null when no object has that key.
            return RealmConnection.Find<TEntity>(key);
        }

        public IQueryable<TEntity> Get<TEntity>() where TEntity : RealmObject
        {
            // Returns a live Realm query, not a copied list.
            return RealmConnection.All<TEntity>();
        }

        public TEntity Update<TEntity>(TEntity entity) where TEntity : RealmObject
        {
            // Passing true makes Add overwrite the stored object that has the same primary key
            // instead of failing on the duplicate.
            return RealmConnection.Add(entity, true);
        }

        public void Delete<TEntity>(TEntity entity) where TEntity : RealmObject
        {
            RealmConnection.Remove(entity);
        }

        public void Delete<TEntity>() where TEntity : RealmObject
        {
            RealmConnection.RemoveAll<TEntity>();
        }

        /// <summary>
        /// The returned transaction must be committed or rolled back, then passed to
        /// EndTransaction.
        /// </summary>
        public Transaction BeginTransaction()
        {
            return RealmConnection.BeginWrite();
        }

        public void EndTransaction(Transaction transaction)
        {
            transaction?.Dispose();
        }

        /// <summary>
        /// The flag makes a second Dispose a no-op; the Realm is closed only when disposing is
        /// true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    RealmConnection?.Dispose();
                }
                RealmConnection = null;
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
