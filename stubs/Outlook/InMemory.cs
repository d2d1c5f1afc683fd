// Stand-in for Outlook itself, a host program that is not rebuilt: a plain in-memory profile
// for a host program and the tests to drive. The Application is its own MAPI namespace;
// its first store is the default one.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application : _Application, NameSpace
    {
        private readonly List<MemStore> stores = new List<MemStore>();
        private readonly MemCollection accounts = new MemCollection();
        private readonly MemCollection folders = new MemCollection();

        public Application(string userName, string userAddress)
        {
            CurrentUser = new MemRecipient(userName, userAddress, this);
        }

        public Recipient CurrentUser { get; }
        public Accounts Accounts { get { return accounts; } }
        public Folders Folders { get { return folders; } }

        public MemStore AddStore(OlExchangeStoreType type, string storeId)
        {
            MemStore st = new MemStore(type, storeId);
            stores.Add(st);
            folders.Add(new MemFolder(st));
            return st;
        }

        public void AddAccount(OlAccountType type, Store deliveryStore)
        {
            accounts.Add(new MemAccount(type, deliveryStore));
        }

        public NameSpace GetNamespace(string Type)
        {
            if (Type != "MAPI")
            {
                throw new ArgumentException("Outlook has only the MAPI namespace", "Type");
            }
            return this;
        }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            return stores[0].GetDefaultFolder(FolderType);
        }

        public Recipient CreateRecipient(string RecipientName)
        {
            return new MemRecipient(RecipientName, null, this);
        }
    }

    public class MemCollection : ArrayList, Accounts, Folders
    {
    }

    // resolves against the address book, which holds the current user
    public class MemRecipient : Recipient
    {
        private readonly Application app;

        public MemRecipient(string name, string address, Application app)
        {
            Name = name;
            Address = address;
            Resolved = address != null;
            this.app = app;
        }

        public string Name { get; private set; }
        public string Address { get; private set; }
        public bool Resolved { get; private set; }

        public bool Resolve()
        {
            Recipient user = app.CurrentUser;
            if (string.Equals(Name, user.Name, StringComparison.OrdinalIgnoreCase) || string.Equals(Name, user.Address, StringComparison.OrdinalIgnoreCase))
            {
                Name = user.Name;
                Address = user.Address;
                Resolved = true;
            }
            return Resolved;
        }
    }

    public class MemAccount : Account
    {
        public MemAccount(OlAccountType type, Store deliveryStore)
        {
            AccountType = type;
            DeliveryStore = deliveryStore;
        }

        public OlAccountType AccountType { get; }
        public Store DeliveryStore { get; }
    }

    public class MemStore : Store
    {
        public MemStore(OlExchangeStoreType type, string storeId)
        {
            ExchangeStoreType = type;
            StoreID = storeId;
            SentItems = new MemFolder(this);
        }

        public OlExchangeStoreType ExchangeStoreType { get; }
        public string StoreID { get; }
        public PropertyAccessor PropertyAccessor { get; } = new MemPropertyAccessor();
        public MemFolder SentItems { get; }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType)
        {
            // This stub returns the store's Sent Items folder whatever FolderType is asked for,
            // unlike Outlook, which returns the default folder of the requested type.
            return SentItems;
        }
    }

    public class MemFolder : MAPIFolder
    {
        public MemFolder(Store store)
        {
            Store = store;
        }

        public Store Store { get; }
    }

    // a property bag; like Outlook, it throws for a property that is not set
    public class MemPropertyAccessor : PropertyAccessor
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public object GetProperty(string SchemaName)
        {
            return properties[SchemaName];
        }

        public void SetProperty(string SchemaName, object Value)
        {
            properties[SchemaName] = Value;
        }
    }

    public class MemMailItem : MailItem
    {
        public MemMailItem(string messageClass)
        {
            MessageClass = messageClass;
        }

        public string MessageClass { get; }
        public PropertyAccessor PropertyAccessor { get; } = new MemPropertyAccessor();
        public MAPIFolder Parent { get; private set; }
        public bool Saved { get; private set; }

        public object Move(MAPIFolder DestFldr)
        {
            Parent = DestFldr;
            return this;
        }

        public void Save()
        {
            Saved = true;
        }
    }
}
