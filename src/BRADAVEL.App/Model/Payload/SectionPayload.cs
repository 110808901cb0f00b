/*
 * Data shape for one section and its questions. Repeatable sections also carry a child id and a
 * child number.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BRADAVEL.App.Model.Payload
{
    public class SectionPayload
    {
        public string Id { get; set; }

        public string VersionId { get; set; }

        public bool IsSectionRepeatable { get; set; }

        public string RepeatableSectionChildId { get; set; }

        public int? RepeatableSectionChildNumber { get; set; }

        public double CompletionPercentage { get; set; }

        /// <summary>
        /// A null Questions list is left out of the JSON.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IList<QuestionPayload> Questions { get; set; }
    }
}
