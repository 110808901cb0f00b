/*
 * Data shape for one comment: id, author, text and a timestamp with offset.
 */
using System;

namespace BRADAVEL.App.Model.Payload
{
    public class CommentPayload
    {
        public string Id { get; set; }

        public string Author { get; set; }

        public string Text { get; set; }

        public DateTimeOffset Date { get; set; }
    }
}
