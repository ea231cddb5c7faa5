/*
 * These classes model a mail-send request: a message with a subject, a body, three recipient
 * lists, an importance, and attachments, plus a flag for saving it to sent items. The property
 * names match the Microsoft Graph message JSON field names.
 */
using System.Text.Json.Serialization;

namespace MELLETIX.Server.Models
{
    public class MessagePostRequest
    {
        public Message message { get; set; }
        public bool saveToSentItems { get; set; }
    }

    public class Message
    {
        public string subject { get; set; }
        public Body body { get; set; }
        public List<Recipient> toRecipients { get; set; }
        public List<Recipient> ccRecipients { get; set; }
        public List<Recipient> bccRecipients { get; set; }
        public string importance { get; set; }
        public bool hasAttachments { get; set; }
        public List<FileAttachment> attachments { get; set; }
    }

    public class Recipient
    {
        public EmailAddress emailAddress { get; set; }
    }

    public class EmailAddress
    {
        public string address { get; set; }
    }

    public class Body
    {
        public string contentType { get; set; }
        public string content { get; set; }
    }

    public class FileAttachment
    {
        [JsonPropertyName("@odata.type")] public string odatatype { get; set; } = "#microsoft.graph.fileAttachment";
        public string contentType { get; set; }
        /// <summary>
        /// The file content is held as text. For a Graph file attachment, this is the
        /// base64-encoded bytes.
        /// </summary>
        public string contentBytes { get; set; }
        public bool isInline { get; set; }
        public string name { get; set; }
    }
}
