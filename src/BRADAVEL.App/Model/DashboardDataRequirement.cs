using System;
using System.Collections.Generic;

namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Class that represent a requirement key fields to be used on dashboard information aggregation
    /// </summary>
    public class DashboardDataRequirement 
    {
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
        /// Gets or sets the ScoreFormula
        /// </summary>
        public string ScoreFormula { get; set; }

        /// <summary>
        /// Gets or sets the ApplicabilityFormula
        /// </summary>
        public string ApplicabilityFormula { get; set; }

        /// <summary>
        /// Gets or sets the MaximumScore
        /// </summary>
        public string MaximumScore { get; set; }

        /// <summary>
        /// Gets or sets the Score
        /// </summary>
        public double Score { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether IsApplicable
        /// </summary>
        public bool IsApplicable { get; set; }

        /// <summary>
        /// Gets or sets the Category
        /// </summary>
        public DashboardDataCategory Category { get; set; }

        /// <summary>
        /// Gets or sets the Criteria
        /// </summary>
        public IList<DashboardDataCriterion> Criteria { get; set; }

        /// <summary>
        /// Gets or sets the ParentId
        /// </summary>
        public string ParentId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardDataRequirement"/> class.
        /// </summary>
        /// <param name="r">The r.</param>
        public DashboardDataRequirement(Requirement r)
        {
            this.Id = r.Id;
            this.VersionId = r.VersionId;
            this.ParentId = r.RequirementParentId;
            this.Code = r.Code;
            this.Name = r.Name;
            this.ScoreFormula = r.ScoreFormula;
            this.ApplicabilityFormula = r.ApplicabilityFormula;
            this.MaximumScore = r.MaximumScore;
            // The category constructor dereferences its argument, so a requirement without a
            // category throws here. The category's Score is not set and stays 0.
            this.Category = new DashboardDataCategory(r.Category);
            // The list is created before the loop, so it is empty rather than null when there are
            // no criteria.
            this.Criteria = new List<DashboardDataCriterion>();
            // Math.Round uses banker's rounding by default, so 3.14159 becomes 3.14 and an exact
            // midpoint such as 0.125 becomes 0.12.
            this.Score = Math.Round(r.Score, 2);
            this.IsApplicable = r.IsApplicable;

            // Only identity and text fields are copied for each criterion. Their Score stays 0
            // here, and a null Criteria list throws.
            foreach (var criterion in r.Criteria)
            {
                this.Criteria.Add(new DashboardDataCriterion(criterion));
            }
        }
    }
}
