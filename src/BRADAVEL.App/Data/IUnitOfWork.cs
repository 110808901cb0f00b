/*
 * Generic data-access contract over Realm objects in which each call picks its entity type, unlike
 * IRepository, which is fixed to one type. It is disposable, and callers open Realm transactions
 * with BeginTransaction and pass them back to EndTransaction.
 */
using Realms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BRADAVEL.App.Data
{
    public interface IUnitOfWork : IDisposable
    {
        TEntity Add<TEntity>(TEntity entity) where TEntity : RealmObject;

        void AddRange<TEntity>(IEnumerable<TEntity> entities) where TEntity : RealmObject;

        TEntity Get<TEntity>(string key) where TEntity : RealmObject;

        /// <summary>
        /// Returns IQueryable rather than IEnumerable, so callers can add LINQ operators before
        /// enumerating.
        /// </summary>
        IQueryable<TEntity> Get<TEntity>() where TEntity : RealmObject;

        TEntity Update<TEntity>(TEntity entity) where TEntity : RealmObject;

        void Delete<TEntity>(TEntity entity) where TEntity : RealmObject;

        void Delete<TEntity>() where TEntity : RealmObject;

        Transaction BeginTransaction();

        void EndTransaction(Transaction transaction);
    }
}
