/*
 * Data shape for a whole questionnaire: identity, author, location, status and completion, with
 * sections and requirements nested inside. Sections hold questions, and questions hold comments
 * and resources, so one object carries the full tree.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BRADAVEL.App.Model.Payload
{
    public class QuestionnairePayload
    {
        public string Id { get; set; }

        public string VersionId { get; set; }

        public string UserName { get; set; }

        public string AuthorName { get; set; }

        public bool IsOrphan { get; set; }

        /// <summary>
        /// Date is a nullable DateTime with no offset, while CreationDate always has a value and
        /// keeps its UTC offset.
        /// </summary>
        public DateTime? Date { get; set; }

        public DateTimeOffset CreationDate { get; set; }

        public int StatusCode { get; set; }

        public string GpsLocation { get; set; }

        public int? ReachablePopulation { get; set; }

        public string Description { get; set; }

        public string LocationName { get; set; }

        public string CountryId { get; set; }

        public string OrphanQuestionnaireStructureId { get; set; }

        public string OrphanQuestionnaireStructureVersionId { get; set; }

        public string SupplyChainGroupId { get; set; }

        public string SupplyChainLevelId { get; set; }

        /// <summary>
        /// Held as a decimal, while SectionPayload stores its own completion percentage as a
        /// double.
        /// </summary>
        public decimal CompletionPercentage { get; set; }

        /// <summary>
        /// A null list is left out of the JSON instead of being written as null.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IList<SectionPayload> Sections { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public IList<RequirementPayload> Requirements { get; set; }
    }
}
