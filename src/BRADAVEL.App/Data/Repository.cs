/*
 * Generic base for every entity repository, working through one injected unit of work. Each single
 * write (Add, Update, Delete) opens its own transaction, commits on success, rolls back on any
 * exception and then ends the transaction, so failures never reach the caller. Reads go straight
 * to the unit of work, and disposing the repository disposes that unit of work as well.
 */
using Realms;
using System;
using System.Collections.Generic;


namespace BRADAVEL.App.Data
{
    public abstract class Repository<TEntity> : IRepository<TEntity>
        where TEntity : RealmObject
    {
        /// <summary>
        /// Shared with the repository's reads and writes and disposed together with the repository.
        /// </summary>
        private readonly IUnitOfWork _unitOfWork;
        private bool _disposedValue;

        protected Repository(IUnitOfWork unitOfWork)
        {
            // A null unit of work is rejected here, so the members below never check for it.
            _unitOfWork = unitOfWork ?? throw new ArgumentNullException(nameof(unitOfWork));
        }
        /// <summary>
        /// Returns the managed object that the unit of work gives back; if the write throws, the
        /// transaction is rolled back and default (null) is returned instead of an exception.
        /// </summary>
        public virtual TEntity Add(TEntity entity)
        {
            TEntity r = default(TEntity);
            using (var transaction = _unitOfWork.BeginTransaction())
            {
                try
                {
                    r = _unitOfWork.Add(entity);
                    transaction.Commit();
                }
                catch
                {
                    // Any exception is swallowed after the rollback, so callers learn about a
                    // failure only through the return value.
                    transaction.Rollback();
                }
                finally
                {
                    // Runs on both paths so the transaction is always handed back to the unit of
                    // work.
                    _unitOfWork.EndTransaction(transaction);
                }
            }
            return r;
        }

        /// <summary>
        /// Opens no transaction here because the unit of work wraps the whole range in one write of
        /// its own.
        /// </summary>
        public void AddRange(IEnumerable<TEntity> entities)
        {
            _unitOfWork.AddRange(entities);
        }

        /// <summary>
        /// Removes one entity in its own transaction; a failure is rolled back without being
        /// reported.
        /// </summary>
        public virtual void Delete(TEntity entity)
        {
            using (var transaction = _unitOfWork.BeginTransaction())
            {
                try
                {
                    _unitOfWork.Delete(entity);
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                }
                finally
                {
                    _unitOfWork.EndTransaction(transaction);
                }
            }
        }

        /// <summary>
        /// Removes every stored entity of this type in one transaction.
        /// </summary>
        public virtual void Delete()
        {
            using (var transaction = _unitOfWork.BeginTransaction())
            {
                try
                {
                    _unitOfWork.Delete<TEntity>();
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                }
                finally
                {
                    _unitOfWork.EndTransaction(transaction);
                }
            }
        }

        /// <summary>
        /// Primary-key lookup; null when the key is not found.
        /// </summary>
        public virtual TEntity Get(string key)
        {
            return _unitOfWork.Get<TEntity>(key);
        }

        /// <summary>
        /// The result is a live query typed as IEnumerable, so LINQ in subclasses filters in
        /// memory.
        /// </summary>
        public virtual IEnumerable<TEntity> Get()
        {
            return _unitOfWork.Get<TEntity>();
        }

        /// <summary>
        /// Upserts by primary key; returns the stored object, or null if the write failed and was
        /// rolled back.
        /// </summary>
        public virtual TEntity Update(TEntity entity)
        {
            TEntity r = default(TEntity);
            using (var transaction = _unitOfWork.BeginTransaction())
            {
                try
                {
                    r = _unitOfWork.Update(entity);
                    transaction.Commit();
                }
                catch
                {
                    transaction.Rollback();
                }
                finally
                {
                    _unitOfWork.EndTransaction(transaction);
                }
            }
            return r;
        }


        /// <summary>
        /// Disposing the repository also disposes the shared unit of work, which closes its Realm.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _unitOfWork?.Dispose();
                }
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
