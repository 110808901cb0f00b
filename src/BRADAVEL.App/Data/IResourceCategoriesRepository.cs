/*
 * ResourceCategory repository whose extra query returns a concrete List rather than an
 * IEnumerable.
 */
using System.Collections.Generic;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface IResourceCategoriesRepository : IRepository<ResourceCategory>
    {
        List<ResourceCategory> GetResourceCategories();
    }
}
