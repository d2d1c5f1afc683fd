using System;
using System.Collections.Generic;
using Microsoft.Win32;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace UniSent.Tests
{
    // AddinModule driven as Outlook drives it, on an in-memory profile: Alice's default store,
    // a second Exchange mailbox account, an account on an additional mailbox, and a POP3 account.
    public class AddinModuleTests
    {
        /// <summary>
        /// This is the same schema path the host reads as OriginatorMachineName. The send test
        /// expects it to stay unset, and the sent-copy test sets it in advance.
        /// </summary>
        private const string sMachineProp = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/OriginatorMachineName/0x0000001F";
        private readonly Outlook.Application app = new Outlook.Application("Alice", "/O=UNISENT/CN=ALICE");
        private readonly Outlook.MemStore defStore;
        private readonly Outlook.MemStore mailbox;
        private readonly Outlook.MemStore additional;
        private readonly Outlook.MemStore pop3;
        /// <summary>
        /// The ADXAddinModule constructor sets CurrentInstance, so the module built for the running
        /// test is the current instance.
        /// </summary>
        private readonly AddinModule module = new AddinModule();

        /// <summary>
        /// The default store is added first because Application.GetDefaultFolder takes stores[0].
        /// Each store is added before the account that delivers to it, and OnConnection here only
        /// records app as HostApplication.
        /// </summary>
        public AddinModuleTests()
        {
            defStore = app.AddStore(Outlook.OlExchangeStoreType.olPrimaryExchangeMailbox, "STORE-ALICE");
            app.AddAccount(Outlook.OlAccountType.olExchange, defStore);
            mailbox = app.AddStore(Outlook.OlExchangeStoreType.olExchangeMailbox, "STORE-SALES");
            app.AddAccount(Outlook.OlAccountType.olExchange, mailbox);
            additional = app.AddStore(Outlook.OlExchangeStoreType.olAdditionalExchangeMailbox, "STORE-BOB");
            app.AddAccount(Outlook.OlAccountType.olExchange, additional);
            pop3 = app.AddStore(Outlook.OlExchangeStoreType.olNotExchange, "STORE-POP3");
            app.AddAccount(Outlook.OlAccountType.olPop3, pop3);
            module.OnConnection(app);
        }

        [Fact]
        public void RegisterAddsTheAddinForOutlookAndUnregisterRemovesIt()
        {
            const string sKey = @"Software\Microsoft\Office\Outlook\Addins\UniSent.AddinModule";
            // ADXRegister creates an AddinModule to read its AddinName. The key path is the
            // Outlook add-ins key plus Marshal.GenerateProgIdForType, which here gives
            // UniSent.AddinModule.
            AddinModule.AddinRegister(typeof(AddinModule));
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(sKey))
            {
                Assert.Equal("UniSent (DEMO)", key.GetValue("FriendlyName"));
                // LoadBehavior is written as a DWord, so GetValue returns a boxed int and the
                // comparison with 3 is between ints.
                Assert.Equal(3, key.GetValue("LoadBehavior"));
            }
            AddinModule.AddinUnregister(typeof(AddinModule));
            // DeleteSubKeyTree is called with false, so it does not throw when the key is missing;
            // once the key is gone, OpenSubKey returns null.
            Assert.Null(Registry.CurrentUser.OpenSubKey(sKey));
        }

        [Fact]
        public void StartupHooksDefaultSentItemsAndThoseOfExchangeMailboxAccountsOnly()
        {
            module.OnStartupComplete();
            // All four stores have an account, yet only the default store and the
            // olExchangeMailbox store are hooked; the olAdditionalExchangeMailbox store and the
            // olNotExchange store are not.
            Assert.True(module.IsConnected(defStore.SentItems));
            Assert.True(module.IsConnected(mailbox.SentItems));
            Assert.False(module.IsConnected(additional.SentItems));
            Assert.False(module.IsConnected(pop3.SentItems));
        }

        [Fact]
        public void ShutdownUnhooksEveryFolder()
        {
            module.OnStartupComplete();
            // its last step, NAR(oNS), throws: Marshal.ReleaseComObject refuses the stand-in namespace, which is no COM object
            Assert.Throws<ArgumentException>(() => module.OnBeginShutdown());
            // These pass even though shutdown threw, which shows the folders were unhooked before
            // the step that throws.
            Assert.False(module.IsConnected(defStore.SentItems));
            Assert.False(module.IsConnected(mailbox.SentItems));
        }

        // The add-in reads items late-bound (Type.InvokeMember), which only a COM object answers:
        // on a stand-in item the read fails and is caught, so the two jobs below end without effect.
        [Fact]
        public void ItemSendLeavesAStandInItemUnstamped()
        {
            Outlook.MemMailItem item = new Outlook.MemMailItem("IPM.Note");
            module.OnItemSend(item);
            // MemPropertyAccessor indexes its dictionary, so reading an unset property throws
            // KeyNotFoundException; that throw is how the test shows nothing was stamped.
            Assert.Throws<KeyNotFoundException>(() => item.PropertyAccessor.GetProperty(sMachineProp));
        }

        [Fact]
        public void SentCopyOfAStandInItemStaysWhereItLanded()
        {
            module.OnStartupComplete();
            Outlook.MemMailItem item = new Outlook.MemMailItem("IPM.Note");
            // The machine name is set in advance and the item is placed in the default Sent Items
            // before ItemAdd is raised for that folder, so it looks like a copy sent from this
            // machine.
            item.PropertyAccessor.SetProperty(sMachineProp, Environment.MachineName);
            item.Move(defStore.SentItems);
            module.OnItemAdd(item, defStore.SentItems);
            // An unchanged Parent and a false Saved flag show that the add-in called neither Move
            // nor Save on the item.
            Assert.Same(defStore.SentItems, item.Parent);
            Assert.False(item.Saved);
        }
    }
}
