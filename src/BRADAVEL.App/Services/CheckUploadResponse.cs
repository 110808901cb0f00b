using System;

namespace BRADAVEL.App.Services
{
    /// <summary>
    /// The server's answer to the pre-upload check of a questionnaire.
    /// </summary>
    public class CheckUploadResponse
    {
        public bool CanUpload { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// True when an earlier upload of this questionnaire is still waiting for approval.
        /// </summary>
        public bool IsPending { get; set; }

        public DateTimeOffset? UploadDate { get; set; }
    }
}
