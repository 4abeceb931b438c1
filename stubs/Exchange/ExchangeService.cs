// Stands in for the Exchange Web Services managed API and the Exchange server: the service, folders, views and search filters over mailbox folders on disk.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion { Exchange2007_SP1 }

    public enum TraceFlags { All }

    public enum WellKnownFolderName { MsgFolderRoot, Inbox, SentItems, Drafts }

    public enum ConflictResolutionMode { AutoResolve }

    public enum OffsetBasePoint { Beginning }

    public enum SortDirection { Ascending, Descending }

    public class AutodiscoverLocalException : Exception
    {
    }

    public class ServiceResponseException : Exception
    {
        public ServiceResponseException(string message) : base(message)
        {
        }
    }

    public class WebCredentials
    {
        /// <summary>
        /// This stub drops the password, so any password is accepted. EWS sends it to the server to
        /// sign in.
        /// </summary>
        public WebCredentials(string username, string password)
        {
            UserName = username;
        }

        public string UserName { get; }
    }

    public class ExchangeService
    {
        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
        }

        public WebCredentials Credentials { get; set; }

        public bool TraceEnabled { get; set; }

        public TraceFlags TraceFlags { get; set; }

        public Uri Url { get; set; }

        /// <summary>
        /// This stub returns every item fully read, body and attachments included. EWS FindItems
        /// leaves the body unloaded until the item is bound or loaded.
        /// </summary>
        public FindItemsResults<Item> FindItems(WellKnownFolderName parentFolderName, SearchFilter searchFilter, ItemView view)
        {
            var folder = Mailbox.WellKnown(this, parentFolderName);
            var found = Directory.GetFiles(folder)
                .Where(f => f.EndsWith(".eml", StringComparison.OrdinalIgnoreCase))
                .Select(f => EmailMessage.Read(this, Mailbox.Join(parentFolderName.ToString(), Path.GetFileName(f)), BodyType.HTML))
                .Where(searchFilter.Matches)
                .OrderBy(m => 0);
            foreach (var order in view.OrderBy)
            {
                var key = order.Key.Value;
                found = order.Value == SortDirection.Ascending ? found.ThenBy(key) : found.ThenByDescending(key);
            }

            return new FindItemsResults<Item>(found.ThenBy(m => m.Id.UniqueId, StringComparer.Ordinal).Skip(view.Offset).Take(view.PageSize));
        }
    }

    public class FindItemsResults<T>
    {
        internal FindItemsResults(IEnumerable<T> items)
        {
            Items = new Collection<T>(items.ToList());
        }

        public Collection<T> Items { get; }
    }

    public class ItemId
    {
        internal ItemId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; }

        public override string ToString() => UniqueId;
    }

    // A folder id is the folder's path inside the mailbox folder, "/"-separated ("" for the mailbox root).
    public class FolderId
    {
        internal FolderId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; }

        public override string ToString() => UniqueId;

        public static implicit operator FolderId(string uniqueId) => uniqueId == null ? null : new FolderId(uniqueId);
    }

    public class Folder
    {
        private readonly ExchangeService _service;

        private Folder(ExchangeService service, string id)
        {
            _service = service;
            Id = new FolderId(id);
            DisplayName = Path.GetFileName(id);
        }

        public FolderId Id { get; }

        public string DisplayName { get; }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            Mailbox.WellKnown(service, name);
            return new Folder(service, name == WellKnownFolderName.MsgFolderRoot ? "" : name.ToString());
        }

        public void Load() => Mailbox.Folder(_service, Id.UniqueId);

        public FindFoldersResults FindFolders(FolderView view)
        {
            return new FindFoldersResults(Directory.GetDirectories(Mailbox.Folder(_service, Id.UniqueId))
                .OrderBy(d => d, StringComparer.Ordinal)
                .Take(view.PageSize)
                .Select(d => new Folder(_service, Mailbox.Join(Id.UniqueId, Path.GetFileName(d))))
                .ToList());
        }
    }

    public class FindFoldersResults : IEnumerable<Folder>
    {
        private readonly List<Folder> _folders;

        internal FindFoldersResults(List<Folder> folders)
        {
            _folders = folders;
        }

        public IEnumerator<Folder> GetEnumerator() => _folders.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class FolderView
    {
        public FolderView(int pageSize)
        {
            PageSize = pageSize;
        }

        public int PageSize { get; }
    }

    public class ItemView
    {
        public ItemView(int pageSize, int offset, OffsetBasePoint offsetBasePoint)
        {
            PageSize = pageSize;
            Offset = offset;
        }

        public int PageSize { get; }

        public int Offset { get; }

        public OrderByCollection OrderBy { get; } = new OrderByCollection();
    }

    public class OrderByCollection : IEnumerable<KeyValuePair<PropertyDefinition, SortDirection>>
    {
        private readonly List<KeyValuePair<PropertyDefinition, SortDirection>> _orders = new List<KeyValuePair<PropertyDefinition, SortDirection>>();

        public void Add(PropertyDefinition propertyDefinition, SortDirection sortDirection) =>
            _orders.Add(new KeyValuePair<PropertyDefinition, SortDirection>(propertyDefinition, sortDirection));

        public IEnumerator<KeyValuePair<PropertyDefinition, SortDirection>> GetEnumerator() => _orders.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class PropertyDefinition
    {
        internal PropertyDefinition(Func<EmailMessage, object> value)
        {
            Value = value;
        }

        internal Func<EmailMessage, object> Value { get; }
    }

    public class ItemSchema
    {
        public static readonly PropertyDefinition DateTimeReceived = new PropertyDefinition(m => m.DateTimeReceived);
    }

    public class EmailMessageSchema : ItemSchema
    {
        public static readonly PropertyDefinition IsRead = new PropertyDefinition(m => m.IsRead);
    }

    public abstract class SearchFilter
    {
        internal abstract bool Matches(EmailMessage message);

        public class IsEqualTo : SearchFilter
        {
            private readonly PropertyDefinition _property;
            private readonly object _value;

            public IsEqualTo(PropertyDefinition propertyDefinition, object value)
            {
                _property = propertyDefinition;
                _value = value;
            }

            internal override bool Matches(EmailMessage message) => Equals(_property.Value(message), _value);
        }
    }
}
