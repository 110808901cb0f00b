using System;
using System.Collections.Generic;
using Realms;

namespace BRADAVEL.App.Model
{
    /// <summary>
    /// Conflicted questionnaire class
    /// </summary>
    [Preserve(AllMembers = true)]
    public class ConflictedQuestionnaire : RealmObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConflictedQuestionnaire"/> class.
        /// </summary>
        public ConflictedQuestionnaire()
        {

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ConflictedQuestionnaire"/> class.
        /// </summary>
        /// <param name="questionnaire">The questionnaire.</param>
        public ConflictedQuestionnaire(Questionnaire questionnaire)
        {
            // Each section goes in as a new QuestionnaireSection built from the source rather than
            // the source object itself. Sections is get-only, so the constructor can only fill it
            // by adding.
            foreach (QuestionnaireSection qs in questionnaire.Sections)
            {
                this.Sections.Add(new QuestionnaireSection(qs));
            }

            // This stamps when the conflicted copy was made, in local time with its offset, not
            // when the questionnaire was created.
            this.CreatedDate = DateTimeOffset.Now;
            // Id is the primary key and reuses the questionnaire's Id, so the copy shares its key
            // with its source.
            this.Id = questionnaire.Id;
            this.VersionId = questionnaire.VersionId;
        }

        /// <summary>
        /// Gets or sets primary key
        /// </summary>
        [PrimaryKey]
        [Preserve]
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the VersionId
        /// </summary>
        [Preserve]
        public string VersionId { get; set; }

        /// <summary>
        /// Gets the Sections
        /// </summary>
        [Preserve]
        public IList<QuestionnaireSection> Sections { get; }

        /// <summary>
        /// Gets or sets createdDate
        /// </summary>
        [Preserve]
        public DateTimeOffset CreatedDate { get; set; }
    }
}
