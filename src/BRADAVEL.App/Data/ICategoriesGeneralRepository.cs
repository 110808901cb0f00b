/*
 * Adds to the generic repository a query for CategoryGeneral records filtered by a version id.
 */
using System.Collections.Generic;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface ICategoriesGeneralRepository : IRepository<CategoryGeneral>
    {
        IEnumerable<CategoryGeneral> GetByVersion(string versionId);
    }
}
