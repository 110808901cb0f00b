/*
 * Returns every stored resource category as a list.
 */
using System.Collections.Generic;
using System.Linq;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public class ResourceCategoriesRepository : Repository<ResourceCategory>,  IResourceCategoriesRepository
    {
        public ResourceCategoriesRepository(IUnitOfWork uow) : base(uow) { }

        /// <summary>
        /// ToList copies the query results into a new list, though the items are still the stored
        /// objects.
        /// </summary>
        public List<ResourceCategory> GetResourceCategories()
        {
            return Get().ToList();
        }
    }
}
