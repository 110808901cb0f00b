/*
 * Hands out units of work and takes them back through EndUnitOfWork; it is itself disposable.
 */
using System;

namespace BRADAVEL.App.Data
{
    public interface IUnitOfWorkFactory : IDisposable
    {
        IUnitOfWork BeginUnitOfWork();

        void EndUnitOfWork(IUnitOfWork unitOfWork);
    }
}
