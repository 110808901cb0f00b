/*
 * Realm-persisted questionnaire section with its questions, plus plain translation classes
 * carrying localized titles and guidance. The two copy constructors build a new, unmanaged section
 * from an existing one, copying every scalar field and rebuilding each question through Question's
 * own copy constructor; the second keeps only questions tied to a given supply chain level.
 * SectionEquals compares sections by Id, VersionId and question set.
 */
using System;using System.Collections.Generic;using System.Linq;using Realms;
namespace BRADAVEL.App.Model {
  [Preserve(AllMembers = true, Conditional = false)]
  public class QuestionnaireSection : RealmObject {
    #region Fields
    [Preserve]
    public string Id { get; set; }

    [Preserve]
    public string VersionId { get; set; }

    [Preserve]
    public string ParentId { get; set; }

    [Preserve]
    public string ParentVersionId { get; set; }

    [Preserve]
    public string Code { get; set; }

    [Preserve]
    public string Title { get; set; }

    [Preserve]
    public string Guidance { get; set; }

    [Preserve]
    public int DisplayOrder { get; set; }

    [Preserve]
    public bool IsRepeatable { get; set; }

    [Preserve]
    public bool IsRepeatableMandatory { get; set; }

    [Preserve]
    public string RepeatableSectionChildId { get; set; }

    [Preserve]
    public int? RepeatableSectionChildNumber { get; set; }

    /// <summary>
    /// Get-only, so the copy constructors fill it with Add; it must already exist on a freshly
    /// constructed, unmanaged section.
    /// </summary>
    [Preserve]
    public virtual IList<Question> Questions {
      get;
    }

    [Preserve]
    public double CompletionPercentage { get; set; }

    #endregion

    #region Constructors

    [Preserve]
    public QuestionnaireSection() {
    }
    /// <summary>
    /// Each question becomes a new Question instance, so the copy shares no question objects with
    /// qs; the result is unmanaged until added to a Realm.
    /// </summary>
    public QuestionnaireSection(QuestionnaireSection qs){
      Id = qs.Id;
      VersionId = qs.VersionId;
      ParentId = qs.ParentId;
      ParentVersionId = qs.ParentVersionId;
      Code = qs.Code;
      Title = qs.Title;
      Guidance = qs.Guidance;
      DisplayOrder = qs.DisplayOrder;
      IsRepeatable = qs.IsRepeatable;
      IsRepeatableMandatory = qs.IsRepeatableMandatory;
      RepeatableSectionChildId = qs.RepeatableSectionChildId;
      RepeatableSectionChildNumber = qs.RepeatableSectionChildNumber;
      CompletionPercentage = qs.CompletionPercentage;
      foreach (var question in qs.Questions){
        Questions.Add(new Question(question));
      }
    }
    public QuestionnaireSection(QuestionnaireSection qs, string supplyChainLevelId) {
      Id = qs.Id;
      VersionId = qs.VersionId;
      ParentId = qs.ParentId;
      ParentVersionId = qs.ParentVersionId;
      Code = qs.Code;
      Title = qs.Title;
      Guidance = qs.Guidance;
      DisplayOrder = qs.DisplayOrder;
      IsRepeatable = qs.IsRepeatable;      
      IsRepeatableMandatory = qs.IsRepeatableMandatory;
      RepeatableSectionChildId = qs.RepeatableSectionChildId;
      RepeatableSectionChildNumber = qs.RepeatableSectionChildNumber;
      CompletionPercentage = qs.CompletionPercentage;
      // Keeps a question if any of its SupplyChainLevels has an Id equal to supplyChainLevelId:
      // levels {A, B} pass for A, and an empty level list never passes. CompletionPercentage is
      // still copied unchanged from qs.
      foreach (var question in qs.Questions.Where(qt => qt.SupplyChainLevels.Any(s => s.Id == supplyChainLevelId))){
        Questions.Add(new Question(question));
      }
    }

    /// <summary>
    /// Order-insensitive on questions: both lists are sorted by Id then VersionId before
    /// SequenceEqual, which compares them pairwise with Question's Equals. Title, Guidance,
    /// DisplayOrder and other fields are ignored; a null section throws.
    /// </summary>
    public bool SectionEquals(QuestionnaireSection section) {
      //1. Compare Questions
      var q1 = section.Questions.OrderBy(x => x.Id).ThenBy(x => x.VersionId).SequenceEqual(Questions.OrderBy(x => x.Id).ThenBy(x => x.VersionId));
      return section.Id == Id && section.VersionId == VersionId && q1;
    }

    #endregion
  }

  #region Translation Objects
  /// <summary>
  /// Plain classes, not RealmObjects, so they are not stored in Realm; their lists stay null until
  /// assigned.
  /// </summary>
  public class QuestionnaireTranslation {
    public string VersionId { get; set; }
    public string CultureName { get; set; }
    public List<SectionTranslation> Sections { get; set; }
    public List<RequirementTranslation> Requirements { get; set; }
    public List<CriterionTranslation> Criteria { get; set; }

    public List<CategoryTranslation> Categories { get; set; }
    public List<ResourceTranslation> Resources { get; set; }
  }

  public class SectionTranslation {
    public string Id { get; set; }
    public string Guidance { get; set; }
    public string Title { get; set; }
    public List<QuestionTranslation> Questions { get; set; }
  }

  public class QuestionTranslation {
    public string Id { get; set; }
    public string Guidance { get; set; }
    public string Title { get; set; }
    public List<QuestionOptionTranslation> Options { get; set; }
  }

  public class QuestionOptionTranslation {
    public string Id { get; set; }
    public string Title { get; set; }
  }

  public class RequirementTranslation {
    public string Id { get; set; }
    public string Guidance { get; set; }
    public string Title { get; set; }
  }

  public class CriterionTranslation {
    public string Id { get; set; }
    public string Guidance { get; set; }
    public string Title { get; set; }
  }

  public class CategoryTranslation {
    public string Id { get; set; }
    public string Guidance { get; set; }
    public string Title { get; set; }
  }

  /// <summary>
  /// Unlike the other translations, it holds no text: it links a ResourceId to a RequirementId with
  /// two priorities and a section reference.
  /// </summary>
  public class ResourceTranslation {
    public string ResourceId { get; set; }
    public string RequirementId { get; set; }
    public int AssessorPriority { get; set; }
    public int ManagerPriority { get; set; }
    public string SectionReference { get; set; }
  }
#endregion
}
