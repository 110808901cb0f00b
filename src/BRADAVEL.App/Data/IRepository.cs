/*
 * Generic contract for storing entities under string keys; the typed repositories in this
 * namespace extend it with their own queries.
 */
using Realms;
using System.Collections.Generic;

namespace BRADAVEL.App.Data
{
    /// <summary>
    /// The RealmObject constraint limits repositories to Realm model types.
    /// </summary>
    public interface IRepository<TEntity> where TEntity : RealmObject
    {
        TEntity Add(TEntity entity);

        void AddRange(IEnumerable<TEntity> entities);

        void Delete(TEntity entity);

        void Delete();

        TEntity Get(string key);

        IEnumerable<TEntity> Get();

        TEntity Update(TEntity entity);

        void Dispose();
    }
}
