/*
 * Stores and reads AppInfo records through the shared Repository base over a unit of work.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public class AppInfoRepository : Repository<AppInfo>,  IAppInfoRepository
    {
        public AppInfoRepository(IUnitOfWork unitOfWork) : base(unitOfWork)
        {
        }
    }
}
