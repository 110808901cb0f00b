/*
 * Repository of AppInfo records, declaring no members beyond IRepository<AppInfo>.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface IAppInfoRepository : IRepository<AppInfo>
    {
    }
}
