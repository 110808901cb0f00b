/*
 * Holds one comment on a question as a Realm object with an Id, author, date and text. Each
 * property keeps its value in a private field while unmanaged and in the Realm once managed. It
 * checks IsManaged at every read and write, so the same instance works before and after being
 * added.
 */
using System;
using Realms;

namespace BRADAVEL.App.Model
{
  [Preserve( AllMembers = true )]
  public class QuestionComment : RealmObject
  {
    private string _id;
    private string _author;
    private DateTimeOffset _date;
    private string _text;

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
    public string Author
    {
      get
      {
        if( this.IsManaged )
          return this.GetStringValue( "Author" );

        return this._author;
      }
      set
      {
        if( !this.IsManaged )
        {
          this._author = value;
          this.RaisePropertyChanged( "Author" );
        }
        else
          this.SetStringValue( "Author", value );
      }
    }

    /// <summary>
    /// Date uses the DateTimeOffset accessors. An unmanaged comment whose Date was never set holds
    /// default(DateTimeOffset), which is the minimum value with a zero offset.
    /// </summary>
    [WovenProperty]
    [Preserve]
    public DateTimeOffset Date
    {
      get
      {
        if( this.IsManaged )
          return this.GetDateTimeOffsetValue( "Date" );

        return this._date;
      }
      set
      {
        if( !this.IsManaged )
        {
          this._date = value;
          this.RaisePropertyChanged( "Date" );
        }
        else
          this.SetDateTimeOffsetValue( "Date", value );
      }
    }

    [WovenProperty]
    [Preserve]
    public string Text
    {
      get
      {
        if( this.IsManaged )
          return this.GetStringValue( "Text" );

        return this._text;
      }
      set
      {
        if( !this.IsManaged )
        {
          this._text = value;
          this.RaisePropertyChanged( "Text" );
        }
        else
          this.SetStringValue( "Text", value );
      }
    }

    /// <summary>
    /// This is the only constructor, so callers set each property after creating the object. The
    /// attribute keeps the linker from removing it.
    /// </summary>
    [Preserve]
    public QuestionComment()
    {
    }
  }
}
