namespace BRADAVEL.App.Model
{
    using System.Linq;
    using Realms;

    /// <summary>
    /// CriterionModel
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CriterionGeneral : RealmObject, IRequirementsFamilyMemberModel
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        [Preserve]
        public CriterionGeneral()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CriterionGeneral"/> class.
        /// </summary>
        /// <param name="c">Parametro</param>
        public CriterionGeneral(CriterionGeneral c)
        {
            // Copies every stored field except IsFromQuestionnaire, which the new instance leaves
            // at false. All copied values are strings or bools, so later changes to the source do
            // not reach the copy.
            this.Id = c.Id;
            this.VersionId = c.VersionId;
            this.Code = c.Code;
            this.Name = c.Name;

            this.Guidance = c.Guidance;
            this.CriterionParentId = c.CriterionParentId;
            this.ShowOnDashboard = c.ShowOnDashboard;
        }

        /// <summary>
        /// Gets or sets the Id
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the VersionId
        /// </summary>
        public string VersionId { get; set; }

        /// <summary>
        /// Gets or sets the Code
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Gets or sets the Name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the Guidance
        /// </summary>
        public string Guidance { get; set; }

        /// <summary>
        /// Gets or sets the CriterionParentId
        /// </summary>
        public string CriterionParentId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the criterion is shown on the dashboard
        /// </summary>
        public bool ShowOnDashboard { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the criterion comes from a questionnaire
        /// </summary>
        public bool IsFromQuestionnaire { get; set; }

        /// <summary>
        /// Compares Id and VersionId with another criterion
        /// </summary>
        /// <param name="c">Parametro</param>
        /// <returns>true when both match</returns>
        public bool IsEqual(CriterionGeneral c)
        {
            // A null argument gives false. Only Id and VersionId are compared, so the same Id
            // under another version is a different criterion, while differing Code, Name or flags
            // still count as equal. String equality is ordinal and case-sensitive, and two null
            // Ids match.
            return c != null && c.Id == this.Id && c.VersionId == this.VersionId;
        }
    }
}
