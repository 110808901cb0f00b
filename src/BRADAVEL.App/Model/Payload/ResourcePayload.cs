/*
 * Data shape for one attached file: its id, MIME type, author, date and filename, with separate
 * fields for Base64 content and a path.
 */
using System;

namespace BRADAVEL.App.Model.Payload
{   
    public class ResourcePayload
    {
        public string Id { get; set; }
        public string RepeatableSectionChildId { get; set; }
        public string MimeType { get; set; }
        public string Author { get; set; }
        public DateTimeOffset Date { get; set; }
        public string Filename { get; set; }
        public string Base64file { get; set; }
        public string Path { get; set; }
    }
}
