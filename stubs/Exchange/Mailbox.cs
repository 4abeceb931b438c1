// Stands in for the Exchange Web Services managed API and the Exchange server: the mailbox store on disk and the RFC 822 / MIME reader and writer for its .eml files.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Exchange.WebServices.Data
{
    // Layout: <ExchangeStandInRoot>/<e-mail address in lower case>/<folder>/<message>.eml, where the
    // well-known folders are Inbox, SentItems and Drafts and any other sub-folder is a custom folder.
    internal static class Mailbox
    {
        private static string Root
        {
            get
            {
                var root = ConfigurationManager.AppSettings["ExchangeStandInRoot"];
                return string.IsNullOrEmpty(root) ? Path.Combine(Path.GetTempPath(), "exchange") : root;
            }
        }

        internal static string PathOf(string address) => Path.Combine(Root, address.Trim().ToLowerInvariant());

        // The mailbox of the account the service signs in with; it must exist, as an account must.
        internal static string Of(ExchangeService service)
        {
            var user = service.Credentials?.UserName ?? throw new ServiceResponseException("No credentials are set on the service.");
            var mailbox = PathOf(user);
            if (!Directory.Exists(mailbox))
            {
                throw new ServiceResponseException("The mailbox " + user + " does not exist (" + mailbox + ").");
            }

            return mailbox;
        }

        // Well-known folders exist in every mailbox, so they are made when first used.
        internal static string WellKnown(ExchangeService service, WellKnownFolderName name)
        {
            var mailbox = Of(service);
            return name == WellKnownFolderName.MsgFolderRoot ? mailbox : Directory.CreateDirectory(Path.Combine(mailbox, name.ToString())).FullName;
        }

        internal static string Folder(ExchangeService service, string folderId)
        {
            // Folder ids here are paths relative to the mailbox directory, unlike EWS, whose
            // folder ids are opaque strings that the server issues.
            var folder = Path.Combine(Of(service), folderId);
            if (!Directory.Exists(folder))
            {
                throw new ServiceResponseException("The specified folder could not be found in the store: " + folderId);
            }

            return folder;
        }

        internal static string Join(string folderId, string name) => folderId.Length == 0 ? name : folderId + "/" + name;

        // Adds a new message file to a folder and returns its file name.
        internal static string Add(string folder, string text)
        {
            var name = DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".eml";
            Store(Path.Combine(folder, name), text, new UTF8Encoding(false));
            return name;
        }

        // Writes a whole file under a temporary name first, so a reader never sees half a message.
        internal static void Store(string path, string text, Encoding encoding)
        {
            var temporary = path + ".tmp";
            File.WriteAllText(temporary, text, encoding);
            if (File.Exists(path))
            {
                File.Replace(temporary, path, null);
            }
            else
            {
                File.Move(temporary, path);
            }
        }
    }

    // A parsed message: its top-level headers, the body text and the file attachments. The file is
    // read as ISO-8859-1 so that every byte maps to one char; text parts are then decoded by charset.
    internal class Mime
    {
        internal static readonly Encoding Latin1 = Encoding.GetEncoding(28591);

        private readonly Dictionary<string, string> _headers;
        private readonly List<KeyValuePair<string, string>> _texts = new List<KeyValuePair<string, string>>();

        internal Mime(string raw, BodyType preferredBody)
        {
            var top = Entity(Regex.Replace(raw, "\r?\n", "\r\n"));
            _headers = top.Key;
            Walk(top);
            var preferred = preferredBody == BodyType.HTML ? "text/html" : "text/plain";
            var text = _texts.Where(t => t.Key == preferred).Concat(_texts).Select(t => (KeyValuePair<string, string>?)t).FirstOrDefault();
            Body = new MessageBody(text?.Key == "text/plain" ? BodyType.Text : BodyType.HTML, text?.Value ?? "");
        }

        internal MessageBody Body { get; }

        internal List<Attachment> Attachments { get; } = new List<Attachment>();

        internal string Header(string name) => _headers.TryGetValue(name, out var value) ? value : null;

        private static KeyValuePair<Dictionary<string, string>, string> Entity(string text)
        {
            var split = text.StartsWith("\r\n", StringComparison.Ordinal) ? 0 : text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var head = split < 0 ? text : text.Substring(0, split);
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var line in Regex.Replace(head, "\r\n(?=[ \t])", "").Split(new[] { "\r\n" }, StringSplitOptions.None))
            {
                var colon = line.IndexOf(':');
                if (colon > 0 && !headers.ContainsKey(line.Substring(0, colon).Trim()))
                {
                    headers[line.Substring(0, colon).Trim()] = Utf8OrLatin1(line.Substring(colon + 1).Trim());
                }
            }

            return new KeyValuePair<Dictionary<string, string>, string>(headers, split < 0 ? "" : text.Substring(split + (split == 0 ? 2 : 4)));
        }

        private void Walk(KeyValuePair<Dictionary<string, string>, string> entity)
        {
            entity.Key.TryGetValue("Content-Type", out var contentType);
            entity.Key.TryGetValue("Content-Disposition", out var disposition);
            entity.Key.TryGetValue("Content-Transfer-Encoding", out var encoding);
            entity.Key.TryGetValue("Content-ID", out var contentId);
            var type = (contentType ?? "text/plain").Split(';')[0].Trim().ToLowerInvariant();
            var boundary = Parameter(contentType, "boundary");
            if (type.StartsWith("multipart/", StringComparison.Ordinal) && boundary != null)
            {
                var pieces = ("\r\n" + entity.Value).Split(new[] { "\r\n--" + boundary }, StringSplitOptions.None);
                foreach (var piece in pieces.Skip(1).TakeWhile(p => !p.StartsWith("--", StringComparison.Ordinal)))
                {
                    var lineEnd = piece.IndexOf("\r\n", StringComparison.Ordinal);
                    if (lineEnd >= 0)
                    {
                        Walk(Entity(piece.Substring(lineEnd + 2)));
                    }
                }

                return;
            }

            var name = Parameter(disposition, "filename") ?? Parameter(contentType, "name");
            var content = Decode(entity.Value, encoding);
            if ((type == "text/plain" || type == "text/html") && name == null
                && !(disposition ?? "").TrimStart().StartsWith("attachment", StringComparison.OrdinalIgnoreCase))
            {
                _texts.Add(new KeyValuePair<string, string>(type, Charset(Parameter(contentType, "charset")).GetString(content)));
            }
            else
            {
                Attachments.Add(new FileAttachment(Words(name) ?? "attachment", contentId?.Trim('<', '>', ' '), content));
            }
        }

        // A header parameter such as boundary, charset or filename; RFC 2231 "name*=utf-8''..." too.
        private static string Parameter(string header, string name)
        {
            foreach (Match match in Regex.Matches(header ?? "", @";\s*([\w\-]+)(\*?)\s*=\s*(?:""([^""]*)""|([^;\s]+))"))
            {
                if (string.Equals(match.Groups[1].Value, name, StringComparison.OrdinalIgnoreCase))
                {
                    var value = match.Groups[3].Success ? match.Groups[3].Value : match.Groups[4].Value;
                    return match.Groups[2].Value == "*" ? Uri.UnescapeDataString(value.Substring(value.LastIndexOf('\'') + 1)) : value;
                }
            }

            return null;
        }

        private static byte[] Decode(string body, string transferEncoding)
        {
            switch ((transferEncoding ?? "").Trim().ToLowerInvariant())
            {
                case "base64":
                    return Convert.FromBase64String(Regex.Replace(body, "[^A-Za-z0-9+/=]", ""));
                case "quoted-printable":
                    return QuotedPrintable(body, false);
                default:
                    return Latin1.GetBytes(body);
            }
        }

        private static byte[] QuotedPrintable(string text, bool underscoreIsSpace)
        {
            var bytes = new List<byte>();
            for (var i = 0; i < text.Length; i++)
            {
                if (text[i] == '=' && i + 2 < text.Length && text[i + 1] == '\r' && text[i + 2] == '\n')
                {
                    i += 2;
                }
                else if (text[i] == '=' && i + 2 < text.Length && Uri.IsHexDigit(text[i + 1]) && Uri.IsHexDigit(text[i + 2]))
                {
                    bytes.Add(Convert.ToByte(text.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    bytes.Add((byte)(underscoreIsSpace && text[i] == '_' ? ' ' : text[i]));
                }
            }

            return bytes.ToArray();
        }

        private static Encoding Charset(string name)
        {
            try
            {
                return name == null ? Encoding.UTF8 : Encoding.GetEncoding(name.Trim());
            }
            catch (ArgumentException)
            {
                return Encoding.UTF8;
            }
        }

        // Headers should be ASCII, but a hand-written file may hold raw UTF-8 in them.
        private static string Utf8OrLatin1(string value)
        {
            try
            {
                return new UTF8Encoding(false, true).GetString(Latin1.GetBytes(value));
            }
            catch (ArgumentException)
            {
                return value;
            }
        }

        // Decodes RFC 2047 encoded words such as =?utf-8?B?...?=.
        internal static string Words(string value)
        {
            if (value == null)
            {
                return null;
            }

            return Regex.Replace(Regex.Replace(value, @"(\?=)\s+(=\?)", "$1$2"), @"=\?([^?]+)\?([BbQq])\?([^?]*)\?=", m =>
                Charset(m.Groups[1].Value).GetString(m.Groups[2].Value.ToUpperInvariant() == "B"
                    ? Convert.FromBase64String(m.Groups[3].Value)
                    : QuotedPrintable(m.Groups[3].Value, true)));
        }

        // Splits an address list ("Name" <a@b>, c@d; ...) outside quotes and angle brackets.
        internal static List<EmailAddress> Addresses(string value)
        {
            var addresses = new List<EmailAddress>();
            value = value ?? "";
            var quoted = false;
            var angle = false;
            var start = 0;
            for (var i = 0; i <= value.Length; i++)
            {
                if (i < value.Length)
                {
                    var c = value[i];
                    quoted = c == '"' ? !quoted : quoted;
                    angle = c == '<' || (angle && c != '>');
                    if ((c != ',' && c != ';') || quoted || angle)
                    {
                        continue;
                    }
                }

                var piece = value.Substring(start, i - start).Trim();
                start = i + 1;
                var lessThan = piece.IndexOf('<');
                if (lessThan >= 0)
                {
                    addresses.Add(new EmailAddress(Words(piece.Substring(0, lessThan).Trim().Trim('"')), piece.Substring(lessThan + 1).TrimEnd('>').Trim()));
                }
                else if (piece.Length > 0)
                {
                    addresses.Add(new EmailAddress(piece));
                }
            }

            return addresses;
        }

        // The time in the newest Received header, else the Date header.
        internal static DateTime? ReceivedDate(Mime mime)
        {
            var received = mime.Header("Received");
            var text = received != null && received.Contains(";") ? received.Substring(received.LastIndexOf(';') + 1) : mime.Header("Date");
            var match = Regex.Match(text ?? "", @"(\d{1,2})\s+([A-Za-z]{3})[a-z]*\s+(\d{2,4})\s+(\d{1,2}):(\d{2})(?::(\d{2}))?\s*([+-])?(\d{2})?(\d{2})?");
            var month = "janfebmaraprmayjunjulaugsepoctnovdec".IndexOf(match.Groups[2].Value.ToLowerInvariant(), StringComparison.Ordinal);
            if (!match.Success || month < 0 || month % 3 != 0)
            {
                return null;
            }

            int Number(int group) => match.Groups[group].Success ? int.Parse(match.Groups[group].Value, CultureInfo.InvariantCulture) : 0;
            var year = Number(3) < 100 ? Number(3) + (Number(3) < 50 ? 2000 : 1900) : Number(3);
            var offset = TimeSpan.FromMinutes((match.Groups[7].Value == "-" ? -1 : 1) * (Number(8) * 60 + Number(9)));
            try
            {
                return new DateTimeOffset(year, month / 3 + 1, Number(1), Number(4), Number(5), Number(6), offset).LocalDateTime;
            }
            catch (ArgumentException)
            {
                return null;
            }
        }

        // Writes a message as MIME: a UTF-8 body, and multipart/mixed with base64 parts when it has
        // attachments. The sender's own copy keeps Bcc and is marked read.
        internal static string Format(EmailMessage message, string from, DateTimeOffset date, string messageId, bool ownCopy)
        {
            var text = new StringBuilder();
            if (ownCopy)
            {
                text.Append("X-Read: true\r\n");
            }

            text.Append("From: ").Append(from).Append("\r\n");
            AddressHeader(text, "To", message.ToRecipients);
            AddressHeader(text, "Cc", message.CcRecipients);
            if (ownCopy)
            {
                AddressHeader(text, "Bcc", message.BccRecipients);
            }

            text.Append("Subject: ").Append(Word(message.Subject ?? "")).Append("\r\n")
                .Append("Date: ").Append(date.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture))
                .Append(date.Offset < TimeSpan.Zero ? "-" : "+").Append(date.Offset.ToString("hhmm", CultureInfo.InvariantCulture)).Append("\r\n")
                .Append("Message-ID: ").Append(messageId).Append("\r\n")
                .Append("MIME-Version: 1.0\r\n");
            var bodyPart = "Content-Type: text/" + (message.Body?.BodyType == BodyType.Text ? "plain" : "html") + "; charset=utf-8\r\n"
                           + "Content-Transfer-Encoding: 8bit\r\n\r\n" + (message.Body?.Text ?? "");
            // Only file attachments are written, so item attachments are dropped from the sent
            // message, unlike Exchange, which sends them as embedded messages.
            var attachments = message.Attachments.OfType<FileAttachment>().ToList();
            if (attachments.Count == 0)
            {
                return text.Append(bodyPart).ToString();
            }

            var boundary = "=_" + Guid.NewGuid().ToString("N");
            text.Append("Content-Type: multipart/mixed; boundary=\"").Append(boundary).Append("\"\r\n\r\n")
                .Append("--").Append(boundary).Append("\r\n").Append(bodyPart).Append("\r\n");
            foreach (var attachment in attachments)
            {
                text.Append("--").Append(boundary).Append("\r\n")
                    .Append("Content-Type: application/octet-stream; name=\"").Append(Word(attachment.Name)).Append("\"\r\n")
                    .Append("Content-Disposition: attachment; filename=\"").Append(Word(attachment.Name)).Append("\"\r\n")
                    .Append("Content-Transfer-Encoding: base64\r\n\r\n")
                    .Append(Convert.ToBase64String(attachment.Content ?? new byte[0], Base64FormattingOptions.InsertLineBreaks)).Append("\r\n");
            }

            return text.Append("--").Append(boundary).Append("--\r\n").ToString();
        }

        private static void AddressHeader(StringBuilder text, string name, EmailAddressCollection addresses)
        {
            if (addresses.Count > 0)
            {
                text.Append(name).Append(": ").Append(string.Join(", ", addresses.Select(a => a.Address))).Append("\r\n");
            }
        }

        private static string Word(string value) =>
            value.All(c => c >= ' ' && c < 127) ? value : "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(value)) + "?=";
    }
}
