/*
 * Realm-persisted record holding a file's MIME type, author, timestamp, file name, path and
 * Base64-encoded content, keyed by Id and RepeatableSectionChildId.
 */
using System;
using Realms;
namespace BRADAVEL.App.Model {
  [Preserve(AllMembers = true, Conditional = false)]
  public class QuestionResource : RealmObject {
    #region Fields
    [Preserve]
    public string Id { get; set; }

    [Preserve]
    public string RepeatableSectionChildId { get; set; }

    [Preserve]
    public string MimeType { get; set; }

    [Preserve]
    public string Author { get; set; }

    [Preserve]
    public DateTimeOffset Date { get; set; }

    [Preserve]
    public string Filename { get; set; }

    [Preserve]
    public string Base64file { get; set; }

    [Preserve]
    public string Path { get; set; }

    #endregion

    #region Constructors

    [Preserve]
    public QuestionResource() {
    }

    #endregion

  }


}
