/*
 * Carries one category's overall Value and its breakdown into ScoreByRequirement entries, each
 * pairing a requirement Code with its own score.
 */
using System.Collections.Generic;

namespace BRADAVEL.App.Model
{
    public class CategoricalData
    {
        public CategoricalData()
        {
            // Starts empty so callers can add scores without a null check, though the public
            // setter can still replace the list.
            ScoresByRequirement = new List<ScoreByRequirement>();
        }

        public string CategoryId { get;  set; }
        public string CategoryVersionId { get;  set; }
        public object Category { get;  set; }
        public double Value { get; set; }
        public IList<ScoreByRequirement> ScoresByRequirement { get; set; }
    }

    public class ScoreByRequirement
    {
        public string Code { get; set; }
        public double Value { get; set; }
    }
}
