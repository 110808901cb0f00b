/*
 * Realm-persisted record of a supply chain level: string identifiers, members text and an integer
 * order.
 */
using Realms;

namespace BRADAVEL.App.Model
{
    public class SupplyChainLevel : RealmObject
    {

		public string Id { get; set; }
		public string Code { get; set; }
		public string Members { get; set; }
		public string GroupId { get; set; }
		public int Order { get; set; }
    }
}
