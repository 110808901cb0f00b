using System;
using Realms;

namespace BRADAVEL.App.Data
{
    /// <summary>
    /// A factory built from a configuration opens a new Realm per unit of work. One built from a
    /// Realm reuses that instance.
    /// </summary>
    public class DbContextFactory : IUnitOfWorkFactory
    {
        private RealmConfiguration _configuration;
        private readonly Realm _realmInstance;
        private bool _disposedValue;

        /// <summary>
        /// Returns a new DbContext instance each time.
        /// </summary>
        public DbContextFactory(RealmConfiguration config)
        {
            _configuration = config;
        }

        /// <summary>
        /// Returns the same unit of work instance (context) each time.
        /// The realm instance passed in is expected to be disposed of in the composition root.
        /// </summary>
        public DbContextFactory(Realm realm)
        {
            _realmInstance = realm;
        }

        /// <summary>
        /// A failure is retried once with the same arguments. A second exception propagates to the
        /// caller.
        /// </summary>
        public IUnitOfWork BeginUnitOfWork()
        {
            try
            {
                return _realmInstance != null
                    ? new DbContext(_realmInstance)
                    : new DbContext(Realm.GetInstance(_configuration));
            }
            catch (Exception)
            {
                return (_realmInstance != null
                    ? new DbContext(_realmInstance)
                    : new DbContext(Realm.GetInstance(_configuration)));
            }
        }

        public void EndUnitOfWork(IUnitOfWork unitOfWork)
        {
            if (_realmInstance == null && unitOfWork is DbContext)
                unitOfWork.Dispose();
        }

        /// <summary>
        /// Only drops the configuration. A Realm passed to the constructor is not disposed here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                _configuration = null;
                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
    }
}
