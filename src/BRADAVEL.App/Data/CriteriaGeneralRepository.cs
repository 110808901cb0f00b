/*
 * Reads CriterionGeneral records and narrows them to a single version.
 */
using System.Collections.Generic;
using System.Linq;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public class CriteriaGeneralRepository : Repository<CriterionGeneral>,  ICriteriaGeneralRepository
    {
        public CriteriaGeneralRepository(IUnitOfWork uow) : base(uow) { }

        /// <summary>
        /// Get() is typed as IEnumerable, so the filter runs in memory over every stored criterion
        /// and keeps exact VersionId matches.
        /// </summary>
        public IEnumerable<CriterionGeneral> GetByVersion(string versionId)
        {
            return this.Get().Where(c => c.VersionId == versionId);
        }
    }
}
