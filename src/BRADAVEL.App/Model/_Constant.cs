/*
 * Maps integer questionnaire status codes to small status objects, and declares the plain data
 * types that describe a questionnaire header and its users. QuestionnaireStatus turns a code into
 * a QuestionnaireStatusMember through GetStatus. Each named property builds a fresh member on
 * every read. QuestionnaireHeader keeps only the integer StatusCode, which GetStatus can turn back
 * into a member.
 */
namespace BRADAVEL.App.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Questionnaire Status
    /// </summary>
    public static class QuestionnaireStatus
    {
        /// <summary>
        /// Get Status by Code
        /// </summary>
        /// <param name="code">code</param>
        /// <returns>QuestionnaireStatusMember</returns>
        public static QuestionnaireStatusMember GetStatus(int code)
        {
            // Codes 1 to 5 each map to one named status. Any other value, including 0 and
            // negatives, falls to Undefined; for example, GetStatus(7) yields Code 0 with an empty
            // Name.
            switch (code)
            {
                case 1:
                    return New;
                case 2:
                    return InProgress;
                case 3:
                    return Complete;
                case 4:
                    return Uploaded;
                case 5:
                    return Rejected;
                default:
                    return Undefined;
            }
        }

        /// <summary>
        /// New
        /// </summary>
        public static QuestionnaireStatusMember New
        {
            // Every read builds a new instance. Because the member class does not override Equals,
            // GetStatus(1) == New is false by reference, so compare statuses by Code. Changing a
            // returned object does not affect later reads.
            get
            {
                return new QuestionnaireStatusMember { Code = 1, Name = "New" };
            }
        }

        /// <summary>
        /// InProgress
        /// </summary>
        public static QuestionnaireStatusMember InProgress
        {
            get
            {
                return new QuestionnaireStatusMember { Code = 2, Name = "InProgress" };
            }
        }

        /// <summary>
        /// Complete
        /// </summary>
        public static QuestionnaireStatusMember Complete
        {
            get
            {
                return new QuestionnaireStatusMember { Code = 3, Name = "Complete" };
            }
        }

        /// <summary>
        /// Uploaded
        /// </summary>
        public static QuestionnaireStatusMember Uploaded
        {
            get
            {
                return new QuestionnaireStatusMember { Code = 4, Name = "Uploaded" };
            }
        }

        /// <summary>
        /// Rejected
        /// </summary>
        public static QuestionnaireStatusMember Rejected
        {
            get
            {
                return new QuestionnaireStatusMember { Code = 5, Name = "Rejected" };
            }
        }

        /// <summary>
        /// UNDEFINED
        /// </summary>
        public static QuestionnaireStatusMember Undefined
        {
            get
            {
                // Code 0 sits outside the 1 to 5 range, so it cannot be mistaken for a real
                // status.
                return new QuestionnaireStatusMember { Code = 0, Name = string.Empty };
            }
        }
    }

    public class QuestionnaireStatusMember
    {
        public QuestionnaireStatusMember()
        {
        }

        public string Name { get; set; }

        public int Code { get; set; }
    }

    /// <summary>
    /// No property here is initialised, so Users stays null until it is assigned.
    /// </summary>
    public class QuestionnaireHeader
    {
        public string Id { get; set; }
        public string VersionId { get; set; }
        public string AssessmentName { get; set; }
        public string CountryName { get; set; }
        public string LocationName { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public string SupplyChainLevel { get; set; }
        public bool IsUploaded { get; set; }
        public string Description { get; set; }
        public List<QuestionnaireHeaderUser> Users { get; set; }
        public bool IsMyFacilities { get; set; }
        /// <summary>
        /// These values line up with the cases in GetStatus, so passing StatusCode to GetStatus
        /// recovers the matching member.
        /// </summary>
        public int StatusCode { get; set; } // 1: New | 2: InProgress | 3: Complete | 4: Uploaded | 5: Rejected
    }

    public class QuestionnaireHeaderUser
    {
        public int Status { get; set; }
        /// <summary>
        /// This date is nullable, so check HasValue before reading it.
        /// </summary>
        public DateTimeOffset? UploadDate { get; set; }
        public Guid UserId { get; set; }
        public string UserFullName { get; set; }
    }
}
