// Stand-in for Outlook's part in loading an add-in, since Outlook can't run here: it installs
// UniSent, loads it into the in-memory Outlook from stubs/Outlook and drives each of its jobs,
// printing one line a step.
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using UniSent;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace OutlookHost
{
    internal static class Program
    {
        private const string sKey = @"Software\Microsoft\Office\Outlook\Addins\UniSent.AddinModule";
        private const string sSchema = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/";

        [STAThread]
        private static int Main()
        {
            AddinModule.AddinRegister(typeof(AddinModule));
            object oLoadBehavior;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(sKey))
            {
                oLoadBehavior = key.GetValue("LoadBehavior");
                Console.WriteLine("Install: FriendlyName '{0}', LoadBehavior {1}", key.GetValue("FriendlyName"), oLoadBehavior);
            }
            if (!3.Equals(oLoadBehavior))
            {
                Console.WriteLine("Outlook loads an add-in only where LoadBehavior is 3");
                return 1;
            }

            Outlook.Application app = new Outlook.Application("Alice", "/O=UNISENT/OU=EXCHANGE/CN=RECIPIENTS/CN=ALICE");
            Outlook.MemStore[] stores =
            {
                app.AddStore(Outlook.OlExchangeStoreType.olPrimaryExchangeMailbox, "ALICE"),
                app.AddStore(Outlook.OlExchangeStoreType.olExchangeMailbox, "SALES"),
                app.AddStore(Outlook.OlExchangeStoreType.olNotExchange, "POP3")
            };
            app.AddAccount(Outlook.OlAccountType.olExchange, stores[0]);
            app.AddAccount(Outlook.OlAccountType.olExchange, stores[1]);
            app.AddAccount(Outlook.OlAccountType.olPop3, stores[2]);
            Console.WriteLine("Profile: user {0}; default store ALICE (primary Exchange mailbox); Exchange account on mailbox SALES; POP3 account on store POP3", app.CurrentUser.Name);

            AddinModule module = new AddinModule();
            module.OnConnection(app);
            module.OnStartupComplete();
            Console.WriteLine("Start: {0}", Hooks(module, stores));

            Outlook.MemMailItem item = new Outlook.MemMailItem("IPM.Note");
            module.OnItemSend(item);
            // After a send, Outlook itself files the sent copy in Sent Items and raises ItemAdd on
            // that folder's items. Here the host does both steps by hand, using the default
            // store's folder.
            item.Move(stores[0].SentItems);
            module.OnItemAdd(item, stores[0].SentItems);
            Console.WriteLine("Send: OriginatorMachineName {0}, Author {1}, in Sent Items of {2}", Property(item, "OriginatorMachineName/0x0000001F"), Property(item, "Author"), item.Parent.Store.StoreID);

            string sEnd = "no error";
            try
            {
                module.OnBeginShutdown();
            }
            catch (Exception e)
            {
                sEnd = e.GetType().Name + ": " + e.Message.Replace(Environment.NewLine, " ");
            }
            Console.WriteLine("Close: ended with {0}; {1}", sEnd, Hooks(module, stores));

            AddinModule.AddinUnregister(typeof(AddinModule));
            Console.WriteLine("Uninstall: key {0}", Registry.CurrentUser.OpenSubKey(sKey) == null ? "gone" : "still there");
            return 0;
        }

        private static string Hooks(AddinModule module, Outlook.MemStore[] stores)
        {
            return string.Join(", ", Array.ConvertAll(stores, s => "Sent Items of " + s.StoreID + (module.IsConnected(s.SentItems) ? " hooked" : " not hooked")));
        }

        private static string Property(Outlook.MemMailItem item, string sName)
        {
            try
            {
                return item.PropertyAccessor.GetProperty(sSchema + sName).ToString();
            }
            catch (KeyNotFoundException)
            {
                return "(not set)";
            }
        }
    }
}
