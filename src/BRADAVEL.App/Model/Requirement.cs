/*
 * A requirement record stored through Realm, holding its identity, formula strings, maximum score
 * as text, computed score, applicability flag, one Category, and lists of Criterion and
 * RequirementResource entries. The copy constructor builds a deep copy: the category, each
 * criterion and each resource are recreated as new objects rather than shared with the source.
 * IsEqual treats two requirements as the same when Id and VersionId match, whatever their other
 * fields hold.
 */
namespace BRADAVEL.App.Model
{
    using System.Collections.Generic;
    using Realms;

    [Realms.Preserve(AllMembers = true)]
    public class Requirement : RealmObject, IRequirementsFamilyMemberModel
    {
        [Realms.Preserve]
        public Requirement()
        {
        }

        public Requirement(Requirement r)
        {
            this.Id = r.Id;
            this.VersionId = r.VersionId;
            this.Code = r.Code;
            this.Name = r.Name;
            this.Guidance = r.Guidance;
            this.RequirementParentId = r.RequirementParentId;
            this.ScoreFormula = r.ScoreFormula;
            this.ApplicabilityFormula = r.ApplicabilityFormula;
            this.MaximumScore = r.MaximumScore;
            this.Score = r.Score;
            this.QuestionsEvolved = r.QuestionsEvolved;
            this.IsApplicable = r.IsApplicable;
            // The source must have a non-null Category, since the Category copy constructor reads
            // its fields directly.
            this.Category = new Category(r.Category);

            // Criteria and Resources have only getters, so the constructor is where these lists
            // are assigned; each entry is copied through its own constructor.
            this.Criteria = new List<Criterion>();
            foreach (Criterion c in r.Criteria)
            {
                this.Criteria.Add(new Criterion(c));
            }

            this.Resources = new List<RequirementResource>();
            foreach (RequirementResource rr in r.Resources)
            {
                // Resources are rebuilt field by field through the four-argument constructor
                // rather than shared with the source.
                this.Resources.Add(new RequirementResource(rr.ResourceId, rr.AssessorPriority, rr.ManagerPriority, rr.SectionReference));
            }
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
        public string RequirementParentId { get; set; }

        [Preserve]
        public string ScoreFormula { get; set; }

        [Preserve]
        public string ApplicabilityFormula { get; set; }

        [Preserve]
        public string MaximumScore { get; set; }

        [Preserve]
        public IList<Criterion> Criteria { get; }

        [Preserve]
        public Category Category { get; set; }

        [Preserve]
        public double Score { get; set; }

        [Preserve]
        public string QuestionsEvolved { get; set; }

        [Preserve]
        public bool IsApplicable { get; set; }

        [Preserve]
        public IList<RequirementResource> Resources { get; }

        /// <summary>
        /// This isn't an override because 2 different objects are effectively equal.
        /// Should only be used in special cases so that we aren't doing deep equality checks all over the place.
        /// </summary>
        /// <param name="c">Requirement we are comparing for equality.</param>
        public bool IsEqual(Requirement c)
        {
            // Null input gives false; Id and VersionId use string equality, so the same Id with a
            // different VersionId gives false.
            return c != null
                && c.Id == this.Id
                && c.VersionId == this.VersionId;
        }
    }
}
