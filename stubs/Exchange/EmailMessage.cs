// Stands in for the Exchange Web Services managed API and the Exchange server: messages kept as .eml files in mailbox folders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum BodyType { HTML, Text }

    public enum BasePropertySet { FirstClassProperties }

    public class PropertySet
    {
        public BodyType RequestedBodyType { get; set; }

        public BasePropertySet BasePropertySet { get; set; }
    }

    public class Item
    {
        public ItemId Id { get; internal set; }
    }

    public class EmailMessage : Item
    {
        private readonly ExchangeService _service;

        public EmailMessage(ExchangeService service)
        {
            _service = service;
        }

        public EmailAddress From { get; set; }

        public EmailAddressCollection ToRecipients { get; } = new EmailAddressCollection();

        public EmailAddressCollection CcRecipients { get; } = new EmailAddressCollection();

        public EmailAddressCollection BccRecipients { get; } = new EmailAddressCollection();

        public string DisplayTo => string.Join("; ", ToRecipients.Select(a => a.Name ?? a.Address));

        public string Subject { get; set; }

        public MessageBody Body { get; set; }

        public DateTime DateTimeReceived { get; private set; }

        public bool IsRead { get; set; }

        public AttachmentCollection Attachments { get; } = new AttachmentCollection();

        /// <summary>
        /// This stub reads every property and uses only RequestedBodyType from the property set.
        /// EWS loads just the requested properties.
        /// </summary>
        public static EmailMessage Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            if (!File.Exists(Path.Combine(Mailbox.Of(service), id.UniqueId)))
            {
                throw new ServiceResponseException("The specified object was not found in the store: " + id.UniqueId);
            }

            return Read(service, id.UniqueId, propertySet.RequestedBodyType);
        }

        internal static EmailMessage Read(ExchangeService service, string id, BodyType preferredBody)
        {
            var path = Path.Combine(Mailbox.Of(service), id);
            var mime = new Mime(File.ReadAllText(path, Mime.Latin1), preferredBody);
            var message = new EmailMessage(service)
            {
                Id = new ItemId(id),
                From = Mime.Addresses(mime.Header("From")).FirstOrDefault(),
                Subject = Mime.Words(mime.Header("Subject")) ?? "",
                Body = mime.Body,
                IsRead = string.Equals(mime.Header("X-Read"), "true", StringComparison.OrdinalIgnoreCase),
                DateTimeReceived = Mime.ReceivedDate(mime) ?? File.GetLastWriteTime(path)
            };
            message.ToRecipients.AddRange(Mime.Addresses(mime.Header("To")));
            message.CcRecipients.AddRange(Mime.Addresses(mime.Header("Cc")));
            message.BccRecipients.AddRange(Mime.Addresses(mime.Header("Bcc")));
            message.Attachments.AddRange(mime.Attachments);
            return message;
        }

        // Stores the read flag as an "X-Read: true" header line; the rest of the file is kept byte for byte.
        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            // This stub ignores the conflict resolution mode and simply rewrites the file. EWS
            // applies the mode when the item has changed on the server.
            var path = ItemPath();
            var text = new StringBuilder(IsRead ? "X-Read: true\r\n" : "");
            var inHeader = true;
            foreach (var line in Regex.Split(File.ReadAllText(path, Mime.Latin1), "(?<=\n)"))
            {
                inHeader = inHeader && line.TrimEnd('\r', '\n').Length > 0;
                if (!(inHeader && line.StartsWith("X-Read:", StringComparison.OrdinalIgnoreCase)))
                {
                    text.Append(line);
                }
            }

            Mailbox.Store(path, text.ToString(), Mime.Latin1);
        }

        public Item Move(FolderId destinationFolderId)
        {
            if (destinationFolderId == null)
            {
                throw new ArgumentNullException(nameof(destinationFolderId));
            }

            var target = Mailbox.Folder(_service, destinationFolderId.UniqueId);
            var name = Path.GetFileName(Id.UniqueId);
            if (File.Exists(Path.Combine(target, name)))
            {
                name = Path.GetFileNameWithoutExtension(name) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".eml";
            }

            File.Move(ItemPath(), Path.Combine(target, name));
            Id = new ItemId(Mailbox.Join(destinationFolderId.UniqueId, name));
            return this;
        }

        // Writes the message into the Drafts folder of the signed-in mailbox.
        public void Save()
        {
            if (Id != null)
            {
                throw new InvalidOperationException("This message has already been saved.");
            }

            var drafts = Mailbox.WellKnown(_service, WellKnownFolderName.Drafts);
            var text = Mime.Format(this, Sender(), DateTimeOffset.Now, NewMessageId(), true);
            Id = new ItemId(Mailbox.Join(WellKnownFolderName.Drafts.ToString(), Mailbox.Add(drafts, text)));
        }

        // Writes the message into SentItems of the signed-in mailbox and into the Inbox of every
        // recipient whose mailbox folder exists under the root; a saved draft leaves Drafts.
        public void SendAndSaveCopy()
        {
            var sent = Mailbox.WellKnown(_service, WellKnownFolderName.SentItems);
            var date = DateTimeOffset.Now;
            var messageId = NewMessageId();
            Mailbox.Add(sent, Mime.Format(this, Sender(), date, messageId, true));
            var delivered = Mime.Format(this, Sender(), date, messageId, false);
            foreach (var recipient in ToRecipients.Concat(CcRecipients).Concat(BccRecipients).Select(a => Mailbox.PathOf(a.Address)).Distinct())
            {
                if (Directory.Exists(recipient))
                {
                    Mailbox.Add(Directory.CreateDirectory(Path.Combine(recipient, WellKnownFolderName.Inbox.ToString())).FullName, delivered);
                }
            }

            if (Id != null)
            {
                File.Delete(ItemPath());
            }
        }

        private string ItemPath() => Path.Combine(Mailbox.Of(_service), Id.UniqueId);

        private string Sender() => From?.Address ?? _service.Credentials.UserName;

        private string NewMessageId() => "<" + Guid.NewGuid().ToString("N") + "@" + Sender().Split('@').Last() + ">";
    }

    public class EmailAddress
    {
        public EmailAddress(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public EmailAddress(string name, string smtpAddress)
        {
            Name = string.IsNullOrEmpty(name) ? null : name;
            Address = smtpAddress;
        }

        public string Name { get; }

        public string Address { get; }

        public static implicit operator EmailAddress(string smtpAddress) => new EmailAddress(smtpAddress);

        public override string ToString() => Name == null ? Address : Name + " <" + Address + ">";
    }

    public class EmailAddressCollection : IEnumerable<EmailAddress>
    {
        private readonly List<EmailAddress> _addresses = new List<EmailAddress>();

        public int Count => _addresses.Count;

        public EmailAddress Add(string smtpAddress)
        {
            var address = new EmailAddress(smtpAddress.Trim());
            _addresses.Add(address);
            return address;
        }

        internal void AddRange(IEnumerable<EmailAddress> addresses) => _addresses.AddRange(addresses);

        public IEnumerator<EmailAddress> GetEnumerator() => _addresses.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class MessageBody
    {
        public MessageBody(BodyType bodyType, string text)
        {
            BodyType = bodyType;
            Text = text;
        }

        public BodyType BodyType { get; }

        public string Text { get; }

        public static implicit operator MessageBody(string text) => new MessageBody(BodyType.HTML, text);

        public static implicit operator string(MessageBody body) => body?.Text;

        public override string ToString() => Text ?? "";
    }

    public abstract class Attachment
    {
        public string Name { get; internal set; }

        public string ContentId { get; internal set; }
    }

    public class FileAttachment : Attachment
    {
        internal FileAttachment(string name, string contentId, byte[] content)
        {
            Name = name;
            ContentId = contentId;
            Content = content;
        }

        public byte[] Content { get; }

        // The content is read together with the message, so there is nothing left to fetch.
        public void Load()
        {
        }
    }

    public class AttachmentCollection : IEnumerable<Attachment>
    {
        private readonly List<Attachment> _attachments = new List<Attachment>();

        public FileAttachment AddFileAttachment(string name, byte[] content)
        {
            var attachment = new FileAttachment(name, null, content);
            _attachments.Add(attachment);
            return attachment;
        }

        internal void AddRange(IEnumerable<Attachment> attachments) => _attachments.AddRange(attachments);

        public IEnumerator<Attachment> GetEnumerator() => _attachments.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
