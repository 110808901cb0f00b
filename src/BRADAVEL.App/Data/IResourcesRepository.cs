using System.Collections.Generic;
using BRADAVEL.App.Domain.Entities;

namespace BRADAVEL.App.Data
{
    public interface IResourcesRepository : IRepository<Resource>
    {
        /// <summary>
        /// Returns a materialized List of every stored resource: the mobile resources are those
        /// synced to the device.
        /// </summary>
        List<Resource> GetMobileResources();
    }
}
