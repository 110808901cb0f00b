/*
 * Contract of settable string properties for a requirements family member: id and version id, plus
 * code, name and guidance.
 */
namespace BRADAVEL.App.Model
{
    public interface IRequirementsFamilyMemberModel
    {
        public string Id { get; set; }
        public string VersionId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Guidance { get; set; }
    }
}
