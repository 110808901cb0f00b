/*
 * Defines a Realm object that carries one string Id. The Id is read from a private field until the
 * object is managed, and from Realm storage after that.
 */
using Realms;

namespace BRADAVEL.App.Model
{
  [Preserve( AllMembers = true )]
  public class ApplicableSupplyChainLevel : RealmObject
  {
    private string _id;

    [Preserve]
    public ApplicableSupplyChainLevel()
    {
    }

    public ApplicableSupplyChainLevel(string id)
    {
      this.Id = id;
    }

    [WovenProperty]
    [Preserve]
    public string Id
    {
      get
      {
        if( this.IsManaged )
          return this.GetStringValue( "Id" );

        return this._id;
      }
      set
      {
        // The unmanaged branch raises PropertyChanged itself. The managed branch only writes
        // through SetStringValue under the name "Id".
        if( !this.IsManaged )
        {
          this._id = value;
          this.RaisePropertyChanged( "Id" );
        }
        else
          this.SetStringValue( "Id", value );
      }
    }
  }
}
