/*
 * Reads version records and formats their numbers.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public class VersionsRepository : Repository<Version>,  IVersionsRepository
    {
        public VersionsRepository(IUnitOfWork uow) : base(uow) { }

        /// <summary>
        /// Looks up the version by primary key and formats it as Major.Minor, so Major 2 and Minor
        /// 1 give "2.1"; returns null when the id is not found.
        /// </summary>
        public string GetVersionName(string id)
        {
            var v = Get(id);
            if(v!=null)
                return string.Format("{0}.{1}", v.Major, v.Minor);
            return null;
        }
    }
}
