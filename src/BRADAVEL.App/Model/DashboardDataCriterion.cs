namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Class that represent a criterion key fields to be used on dashboard information aggregation
    /// </summary>
    public class DashboardDataCriterion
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
        /// Gets or sets the Score
        /// </summary>
        public double Score { get; set; }

        /// <summary>
        /// Gets or sets the ParentId
        /// </summary>
        public string ParentId { get; set; }

        /// <summary>
        /// Gets or sets the Guidance
        /// </summary>
        public string Guidance { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardDataCriterion"/> class.
        /// </summary>
        /// <param name="c">The c.</param>
        public DashboardDataCriterion(Criterion c)
        {
            // Score is left at its default of 0 by both constructors and must be assigned
            // afterwards.
            this.Id = c.Id;
            this.VersionId = c.VersionId;
            this.Code = c.Code;
            this.Name = c.Name;
            this.ParentId = c.CriterionParentId;
            this.Guidance = c.Guidance;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardDataCriterion"/> class.
        /// From Generic
        /// </summary>
        /// <param name="c">The c.</param>
        public DashboardDataCriterion(CriterionGeneral c)
        {
            // This mirrors the Criterion overload field for field, so a criterion taken from
            // either type takes part in IsEqual alike.
            this.Id = c.Id;
            this.VersionId = c.VersionId;
            this.Code = c.Code;
            this.Name = c.Name;
            this.ParentId = c.CriterionParentId;
            this.Guidance = c.Guidance;
        }

        /// <summary>
        /// Determines whether the specified dashboard data criterion is equal.
        /// </summary>
        /// <param name="cr">The cr.</param>
        /// <returns>
        ///   <c>true</c> if equal; otherwise, <c>false</c>.
        /// </returns>
        internal bool IsEqual(DashboardDataCriterion cr)
        {
            // A null criterion is treated as unequal rather than raising an exception.
            if (cr == null)
            {
                return false;
            }

            // Two criteria match only when both Id and VersionId are equal. Both being null also
            // counts as equal, and the Score and text fields play no part.
            if (this.Id == cr.Id && this.VersionId == cr.VersionId)
            {
                return true;
            }

            return false;
        }
    }
}
