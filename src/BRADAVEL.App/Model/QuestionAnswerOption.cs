/*
 * Stores one answer choice for a question as a Realm object with Id, Key, Value and a Checked
 * flag. Every property works in two modes. Before the object is managed, it uses its private field
 * and raises PropertyChanged itself. After the object is added to a Realm, the getter and setter
 * go to the stored value by the property's name string, so each string literal must match its
 * property name.
 */
using Realms;

namespace BRADAVEL.App.Model
{
  [Preserve( AllMembers = true )]
  public class QuestionAnswerOption : RealmObject
  {
    private string _id;
    private string _key;
    private string _value;
    private bool _checked;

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
        if( !this.IsManaged )
        {
          this._id = value;
          this.RaisePropertyChanged( "Id" );
        }
        else
          this.SetStringValue( "Id", value );
      }
    }

    [WovenProperty]
    [Preserve]
    public string Key
    {
      get
      {
        if( this.IsManaged )
          return this.GetStringValue( "Key" );

        return this._key;
      }
      set
      {
        if( !this.IsManaged )
        {
          this._key = value;
          this.RaisePropertyChanged( "Key" );
        }
        else
          this.SetStringValue( "Key", value );
      }
    }

    [WovenProperty]
    [Preserve]
    public string Value
    {
      get
      {
        if( this.IsManaged )
          return this.GetStringValue( "Value" );

        return this._value;
      }
      set
      {
        if( !this.IsManaged )
        {
          this._value = value;
          this.RaisePropertyChanged( "Value" );
        }
        else
          this.SetStringValue( "Value", value );
      }
    }

    /// <summary>
    /// Checked uses the Boolean accessors. An unmanaged option that was never set reads as false.
    /// </summary>
    [WovenProperty]
    [Preserve]
    public bool Checked
    {
      get
      {
        if( this.IsManaged )
          return this.GetBooleanValue( "Checked" );

        return this._checked;
      }
      set
      {
        if( !this.IsManaged )
        {
          this._checked = value;
          this.RaisePropertyChanged( "Checked" );
        }
        else
          this.SetBooleanValue( "Checked", value );
      }
    }

    [Preserve]
    public QuestionAnswerOption()
    {
    }

    /// <summary>
    /// Assigns through the properties rather than the fields. A new unmanaged option therefore
    /// fills its fields and raises PropertyChanged once per property, four times in all.
    /// </summary>
    public QuestionAnswerOption(string id, string key, string value, bool @checked)
    {
      this.Id = id;
      this.Key = key;
      this.Value = value;
      this.Checked = @checked;
    }
  }
}
