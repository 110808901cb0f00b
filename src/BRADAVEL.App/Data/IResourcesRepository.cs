using System.Collections.Generic;
using BRADAVEL.App.Domain.Entities;

namespace BRADAVEL.App.Data
{
    public interface IResourcesRepository : IRepository<Resource>
    {
        /// <summary>
        /// Returns a materialized List holding only the subset selected for mobile, not every
        /// stored resource.
        /// </summary>
        List<Resource> GetMobileResources();
    }
}
