/*
 * Realm-persisted resource category with an Id, a code and a name.
 */
using Realms;
namespace BRADAVEL.App.Model {
  [Preserve(AllMembers = true, Conditional = false)]
  public class ResourceCategory : RealmObject {
    #region Fields
    /// <summary>
    /// Realm enforces one object per Id; adding a duplicate without update throws.
    /// </summary>
    [PrimaryKey]
    [Preserve]
    public string Id { get; set; }

    [Preserve]
    public string Code { get; set; }

    [Preserve]
    public string Name { get; set; }

    #endregion

    #region Constructors

    [Preserve]
    public ResourceCategory() {
    }

    #endregion
  }
}
