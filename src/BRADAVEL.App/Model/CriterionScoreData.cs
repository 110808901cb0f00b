/*
 * Has the same shape as CategoricalData, but for a criterion: an untyped Criterion object, its
 * overall Value, and per-requirement scores that reuse ScoreByRequirement.
 */
using System;
using System.Collections.Generic;

namespace BRADAVEL.App.Model
{
    public class CriterionScoreData
    {
        public CriterionScoreData()
        {
            ScoresByRequirement = new List<ScoreByRequirement>();
        }

        public string CriterionId { get; set; }
        public string CriterionVersionId { get; set; }
        public Object Criterion { get; set; }
        public Double Value { get; set; }
        public IList<ScoreByRequirement> ScoresByRequirement { get; set; }
    }
}
