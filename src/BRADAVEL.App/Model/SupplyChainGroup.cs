/*
 * Realm-persisted supply chain group with an Id, a code, a single Members string and an integer
 * Order.
 */
using Realms;
namespace BRADAVEL.App.Model {
  [Preserve(AllMembers = true, Conditional = false)]
  public class SupplyChainGroup : RealmObject {
    #region Fields
    [Preserve]
    public string Id { get; set; }

    [Preserve]
    public string Code { get; set; }

    /// <summary>
    /// One string, not a list of members.
    /// </summary>
    [Preserve]
    public string Members { get; set; }

    [Preserve]
    public int Order { get; set; }

    #endregion
    #region Constructors

    [Preserve]
    public SupplyChainGroup() {
    }

    #endregion
  }
}
