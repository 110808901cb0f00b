/*
 * Turns a stored requirement into display values: a percentage score, a weighted "score/maximum"
 * string, a sub-requirement flag, and a name tagged with which formulas affect it.
 */
using System;

namespace BRADAVEL.App.ViewModels
{
    public class RequirementViewModel : RequirementFamilyMemberViewModel<Model.Requirement>
    {
        public new string QuestionsEvolved { get; set; }
        public double Score { get; set; }
        public string MaximumScore { get; set; }
        public string ApplicabilityFormula { get; set; }
        public string ScoreFormula { get; set; }
        public bool IsSubRequirement { get; set; }
        public bool ApplicabilityImpacted { get; set; }
        public bool ScoreImpacted { get; set; }
        public bool IsApplicable { get; set; }
        public bool IsNotApplicable { get { return !IsApplicable; } }

        public string CodeAndNameAndQuestionImpact
        {
            get
            {
                // The [a], [s] and [a,s] suffixes are the markers that the page legends
                // FromApplicabilityText and FromScoreText explain.
                if (ApplicabilityImpacted && ScoreImpacted)
                    return CodeAndName + " [a,s]";
                else if (ApplicabilityImpacted)
                    return CodeAndName + " [a]";
                else if (ScoreImpacted)
                    return CodeAndName + " [s]";
                else
                    return CodeAndName;
            }
        }

        public string WeightedScore { get; set; }

        public RequirementViewModel(Model.Requirement model) : base(model)
        {
            QuestionsEvolved = model.QuestionsEvolved;
            // This is the percentage of the maximum: Score 3 with MaximumScore "4" gives 75. A
            // null maximum is parsed as 0, and 0/0 yields NaN, which is reported as 0.
            var scoreCalculation = model.Score / Convert.ToDouble(model.MaximumScore ?? "0") * 100.0;
            Score = double.IsNaN(scoreCalculation) ? 0 : scoreCalculation;
            ApplicabilityFormula = model.ApplicabilityFormula;
            ScoreFormula = model.ScoreFormula;
            MaximumScore = model.MaximumScore;
            // A missing parent id, or one equal to Guid.Empty in string form, means the
            // requirement is top-level.
            IsSubRequirement = model.RequirementParentId != null && model.RequirementParentId != Guid.Empty.ToString();
            ParentId = model.RequirementParentId;
            IsApplicable = model.IsApplicable;
            // Score 3.456 with MaximumScore "5" gives "3.46/5".
            WeightedScore = Math.Round(model.Score, 2) + "/" + model.MaximumScore;
        }
    }
}
