/*
 * Data shape for one requirement's id, version, applicability flag and numeric score.
 */
namespace BRADAVEL.App.Model.Payload
{
    public class RequirementPayload
    {
        public string Id { get; set; }

        public string VersionId { get; set; }

        public bool IsApplicable { get; set; }

        public double Score { get; set; }
    }
}
