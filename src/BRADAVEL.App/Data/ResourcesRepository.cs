/*
 * Returns every stored Resource entity as a list.
 */
using System.Collections.Generic;
using System.Linq;
using BRADAVEL.App.Domain.Entities;

namespace BRADAVEL.App.Data
{
    public class ResourcesRepository : Repository<Resource>,  IResourcesRepository
    {
        public ResourcesRepository(IUnitOfWork uow) : base(uow) { }

        /// <summary>
        /// No filter is applied; ToList fills a new list with every stored record.
        /// </summary>
        public List<Resource> GetMobileResources()
        {
            return Get().ToList();
        }
    }
}
