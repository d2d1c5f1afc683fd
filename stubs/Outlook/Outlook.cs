// Stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook), which no package
// registry serves: the interfaces with only the members UniSent calls, and enums with Outlook's values.
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderSentMail = 5
    }

    public enum OlAccountType
    {
        olExchange = 0,
        olPop3 = 3
    }

    public enum OlExchangeStoreType
    {
        olPrimaryExchangeMailbox = 0,
        olExchangeMailbox = 1,
        olNotExchange = 3,
        olAdditionalExchangeMailbox = 4
    }

    public interface _Application
    {
        NameSpace GetNamespace(string Type);
    }

    public interface NameSpace
    {
        Recipient CurrentUser { get; }
        Accounts Accounts { get; }
        Folders Folders { get; }
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
        Recipient CreateRecipient(string RecipientName);
    }

    public interface Recipient
    {
        string Name { get; }
        string Address { get; }
        bool Resolved { get; }
        bool Resolve();
    }

    public interface Accounts : IEnumerable
    {
    }

    public interface Folders : IEnumerable
    {
    }

    public interface Account
    {
        OlAccountType AccountType { get; }
        Store DeliveryStore { get; }
    }

    public interface MAPIFolder
    {
        Store Store { get; }
    }

    public interface Store
    {
        OlExchangeStoreType ExchangeStoreType { get; }
        string StoreID { get; }
        PropertyAccessor PropertyAccessor { get; }
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
    }

    public interface PropertyAccessor
    {
        object GetProperty(string SchemaName);
        void SetProperty(string SchemaName, object Value);
    }

    // what UniSent calls on each kind of item that it moves
    public interface MovableItem
    {
        PropertyAccessor PropertyAccessor { get; }
        object Move(MAPIFolder DestFldr);
        void Save();
    }

    /// <summary>
    /// Outlook's interop has no common MovableItem interface; in this stub the six item interfaces
    /// share it, while in Outlook each item interface declares PropertyAccessor, Move and Save
    /// itself.
    /// </summary>
    public interface MailItem : MovableItem { }
    public interface MeetingItem : MovableItem { }
    public interface TaskRequestItem : MovableItem { }
    public interface TaskRequestAcceptItem : MovableItem { }
    public interface TaskRequestDeclineItem : MovableItem { }
    public interface TaskRequestUpdateItem : MovableItem { }
}
