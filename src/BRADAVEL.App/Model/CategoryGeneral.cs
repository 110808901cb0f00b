namespace BRADAVEL.App.Model
{
    using System.Linq;
    using Realms;
    using BRADAVEL.App.Helpers;
    using Xamarin.Forms;

    /// <summary>
    /// CategoryModel
    /// </summary>
    [Preserve(AllMembers = true)]
    public class CategoryGeneral : RealmObject, IRequirementsFamilyMemberModel
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        [Preserve]
        public CategoryGeneral()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CategoryGeneral"/> class.
        /// </summary>
        /// <param name="c">Parametro</param>
        public CategoryGeneral(CategoryGeneral c)
        {
            // Builds a separate instance from the source's values. Under Realm, an object created
            // with new stays unmanaged until it is added to a realm.
            this.Id = c.Id;
            this.VersionId = c.VersionId;
            this.Code = c.Code;
            this.Name = c.Name;

            // IsFromQuestionnaire is not copied, so the new instance always starts with it false,
            // whatever the source holds.
            this.Guidance = c.Guidance;
            this.CategoryParentId = c.CategoryParentId;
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
        /// Gets or sets the CategoryParentId
        /// </summary>
        public string CategoryParentId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the category is shown on the dashboard
        /// </summary>
        public bool ShowOnDashboard { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the category comes from a questionnaire
        /// </summary>
        public bool IsFromQuestionnaire { get; set; }
    }
}
