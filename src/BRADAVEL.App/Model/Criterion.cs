namespace BRADAVEL.App.Model
{
    using Realms;

    [Realms.Preserve(AllMembers = true)]
    public class Criterion : RealmObject, IRequirementsFamilyMemberModel
    {
        /// <summary>
        /// Realm builds stored objects through this parameterless constructor; Preserve keeps the
        /// linker from removing it.
        /// </summary>
        [Realms.Preserve]
        public Criterion()
        {
        }

        /// <summary>
        /// c must not be null; its fields are read without a check and the copy is a separate
        /// object.
        /// </summary>
        public Criterion(Criterion c)
        {
            this.Id = c.Id;
            this.VersionId = c.VersionId;
            this.Code = c.Code;
            this.Name = c.Name;
            this.Guidance = c.Guidance;
            this.CriterionParentId = c.CriterionParentId;
            this.ShowOnDashboard = c.ShowOnDashboard;
        }

        [Preserve]
        public string Id { get; set; }

        [Preserve]
        public string VersionId { get; set; }

        [Preserve]
        public string Code { get; set; }

        [Preserve]
        public string Name { get; set; }

        [Preserve]
        public string Guidance { get; set; }

        [Preserve]
        public string CriterionParentId { get; set; }

        [Preserve]
        public bool ShowOnDashboard { get; set; }

        [Preserve]
        public bool IsFromQuestionnaire { get; set; }

        /// <summary>
        /// This isn't an override because 2 different objects are effectively equal.
        /// Should only be used in special cases so that we aren't doing deep equality checks all over the place.
        /// </summary>
        /// <param name="c">Criterion we are comparing for equality.</param>
        public bool IsEqual(Criterion c)
        {
            // Only Id and VersionId are compared; null gives false, and matching null Ids count as
            // equal.
            return c != null
                && c.Id == this.Id
                && c.VersionId == this.VersionId;
        }
    }
}
