namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Class that represent a category key fields to be used on dashboard information aggregation
    /// </summary>
    public class DashboardDataCategory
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
        /// Gets or sets the Guidance
        /// </summary>
        public string Guidance { get; set; }

        /// <summary>
        /// Gets or sets the Score
        /// </summary>
        public double Score { get; set; }

        /// <summary>
        /// Gets or sets the ParentId
        /// </summary>
        public string ParentId { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardDataCategory"/> class.
        /// </summary>
        /// <param name="c">The c.</param>
        public DashboardDataCategory(Category c)
        {
            // Neither constructor sets Score, so it reads 0 until a caller assigns it.
            this.Id = c.Id;
            this.VersionId = c.VersionId;
            this.Code = c.Code;
            this.Name = c.Name;
            this.ParentId = c.CategoryParentId;
            this.Guidance = c.Guidance;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DashboardDataCategory"/> class.
        /// </summary>
        /// <param name="c">The c.</param>
        public DashboardDataCategory(CategoryGeneral c)
        {
            // This copies the same fields as the Category overload. Instances from either source
            // therefore compare the same way in IsEqual.
            this.Id = c.Id;
            this.VersionId = c.VersionId;
            this.Code = c.Code;
            this.Name = c.Name;
            this.ParentId = c.CategoryParentId;
            this.Guidance = c.Guidance;
        }

        /// <summary>
        /// Determines whether the specified dashboard data category is equal.
        /// </summary>
        /// <param name="ca">The ca.</param>
        /// <returns>
        ///   <c>true</c> if equal; otherwise, <c>false</c>.
        /// </returns>
        internal bool IsEqual(DashboardDataCategory ca)
        {
            // A null argument gives false instead of throwing.
            if (ca == null)
            {
                return false;
            }

            // Equality rests only on Id and VersionId, compared as ordinal strings. Code, Name,
            // Guidance and Score are ignored, and the same Id with another VersionId is a
            // different category.
            if (this.Id == ca.Id && this.VersionId == ca.VersionId)
                return true;

            return false;
        }
    }
}
