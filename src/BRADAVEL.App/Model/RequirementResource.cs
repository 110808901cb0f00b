/*
 * A resource link stored through Realm: a ResourceId, assessor and manager priorities, and a
 * section reference. Realm uses the empty constructor, while the four-argument one sets every
 * property and is what the Requirement copy constructor calls.
 */
namespace BRADAVEL.App.Model
{
    using Realms;

    [Realms.Preserve(AllMembers = true)]
    public class RequirementResource : RealmObject
    {
        [Realms.Preserve]
        public RequirementResource()
        {
        }

        public RequirementResource(
             string resourceId,
             int assessorPriority,
             int managerPriority,
             string sectionReference)
        {
            ResourceId = resourceId;
            AssessorPriority = assessorPriority;
            ManagerPriority = managerPriority;
            SectionReference = sectionReference;
        }

        [Preserve]
        public string ResourceId { get; set; }

        [Preserve]
        public int AssessorPriority { get; set; }

        [Preserve]
        public int ManagerPriority { get; set; }

        [Preserve]
        public string SectionReference { get; set; }
    }
}
