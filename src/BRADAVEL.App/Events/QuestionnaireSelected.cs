/*
 * Defines a Prism pub/sub event whose payload names an action string, a questionnaire and its
 * version, and optionally a section and its version. Publishers fill the payload through one of
 * two constructors, and the setters are private, so receivers cannot change it.
 */
using System;
using Prism.Events;

namespace BRADAVEL.App.Events
{
    public class QuestionnaireNavigationEventArgs : EventArgs
    {
        /// <summary>
        /// Chains to the three-argument constructor first, so Action and the questionnaire ids are
        /// set before the section ids.
        /// </summary>
        public QuestionnaireNavigationEventArgs(string action, string questionnaireId, string questionnaireVersionId,
            string sectionId, string sectionVersionId) : this(action, questionnaireId, questionnaireVersionId)
        {
            SectionId = sectionId;
            SectionVersionId = sectionVersionId;
        }

        /// <summary>
        /// Leaves SectionId and SectionVersionId null.
        /// </summary>
        public QuestionnaireNavigationEventArgs(string action, string questionnaireId, string questionnaireVersionId)
        {
            Action = action;
            QuestionnaireId = questionnaireId;
            QuestionnaireVersionId = questionnaireVersionId;
        }

        public string Action { get; private set; }

        public string QuestionnaireId { get; private set; }

        public string QuestionnaireVersionId { get; private set; }

        public string SectionId { get; private set; }

        public string SectionVersionId { get; private set; }
    }

    /// <summary>
    /// Subscribers receive a QuestionnaireNavigationEventArgs through Prism's event aggregator.
    /// </summary>
    public class QuestionnaireSelected : PubSubEvent<QuestionnaireNavigationEventArgs> { }
}
