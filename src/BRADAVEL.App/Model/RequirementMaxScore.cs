namespace BRADAVEL.App.Model
{
    using System.Diagnostics.CodeAnalysis;
    using Realms;
    using BRADAVEL.App.Helpers;
    using BRADAVEL.App.Model;

    /// <summary>
    /// RequirementMaxScoreModel
    /// </summary>
    [Preserve(AllMembers = true)]
    public class RequirementMaxScore : RealmObject
    {
        /// <summary>
        /// Gets or sets the RequirementMaxScores.RequirementId
        /// </summary>
        public string RequirementId { get; set; }

        /// <summary>
        /// Gets or sets the RequirementMaxScores.VersionId
        /// </summary>
        public string VersionId { get; set; }

        /// <summary>
        /// Gets or sets the RequirementMaxScores.SupplyChainCode
        /// </summary>
        public string SupplyChainCode { get; set; }

        /// <summary>
        /// Gets or sets the RequirementMaxScores.Score
        /// </summary>
        public int? Score { get; set; }
    }
}
