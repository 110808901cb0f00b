/*
 * Data shape for one question's answer and state, serialized with Newtonsoft.Json. It nests an
 * optional comment and a list of resources, and carries an applicability formula and calculator
 * fields as plain strings.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BRADAVEL.App.Model.Payload
{
    public class QuestionPayload
    {
        public string Id { get; set; }

        public string VersionId { get; set; }

        public string Value { get; set; }

        public string Author { get; set; }

        public DateTimeOffset? Date { get; set; }

        public int QuestionOrder { get; set; }

        public string ApplicabilityFormula { get; set; }

        public CommentPayload Comment { get; set; }

        public bool IsApplicable { get; set; }

        /// <summary>
        /// A null Resources list is left out of the JSON instead of being written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IList<ResourcePayload> Resources { get; set; }

        public bool IsFlagged { get; set; }

        public string CalculatorParameters { get; set; }

        public string CalculatedValue { get; set; }
    }
}
