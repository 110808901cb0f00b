/*
 * Version repository that can also resolve a version id to its name.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface IVersionsRepository : IRepository<Model.Version>
    {
        string GetVersionName(string id);
    }
}
