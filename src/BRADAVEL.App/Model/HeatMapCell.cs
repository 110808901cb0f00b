/*
 * One heat-map cell: the score where a category meets a criterion, with the ids and codes of both
 * and a flag for showing the score.
 */
namespace BRADAVEL.App.Model
{
    public class HeatMapCell
    {
        public double Score { get; set; }

        public string CategoryId {get; set;}
        public string CriterionId { get; set;}
        public string CategoryCode { get; set; }
        public string CriterionCode {get; set;}
        public bool ShowScore { get; set; }
    }
}
