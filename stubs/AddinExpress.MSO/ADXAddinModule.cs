// Stand-in for Add-in Express (AddinExpress.MSO), which no package registry serves.
// It holds only what UniSent calls, plus the calls that a host makes: OnConnection,
// OnStartupComplete and OnBeginShutdown as Office's IDTExtensibility2 does, and
// OnItemSend and OnItemAdd for what Outlook raises.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);
    public delegate void ADXOlItemSend_EventHandler(object sender, ADXOlItemSendEventArgs e);

    public enum ADXOfficeHostApp
    {
        ohaOutlook
    }

    public class ADXOlItemSendEventArgs : EventArgs
    {
        public ADXOlItemSendEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }
    }

    public class ADXCancelEventArgs : CancelEventArgs
    {
    }

    public class ADXAddinModule : Component
    {
        private const string sAddinsKey = @"Software\Microsoft\Office\Outlook\Addins\";
        internal readonly List<ADXOutlookItemsEvents> connections = new List<ADXOutlookItemsEvents>();

        public ADXAddinModule()
        {
            CurrentInstance = this;
        }

        public static ADXAddinModule CurrentInstance { get; private set; }
        public object HostApplication { get; private set; }
        public string AddinName { get; set; }
        public ADXOfficeHostApp SupportedApps { get; set; }

        public event ADXEvents_EventHandler AddinStartupComplete;
        public event ADXEvents_EventHandler AddinBeginShutdown;

        public virtual IContainer GetContainer()
        {
            return null;
        }

        public virtual void UninstallControls()
        {
        }

        // registers the add-in where Outlook looks for it
        protected static void ADXRegister(Type t)
        {
            using (ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(t))
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(sAddinsKey + Marshal.GenerateProgIdForType(t)))
            {
                key.SetValue("FriendlyName", module.AddinName);
                key.SetValue("LoadBehavior", 3, RegistryValueKind.DWord);
            }
        }

        protected static void ADXUnregister(Type t)
        {
            using (ADXAddinModule module = (ADXAddinModule)Activator.CreateInstance(t))
            {
                module.UninstallControls();
            }
            Registry.CurrentUser.DeleteSubKeyTree(sAddinsKey + Marshal.GenerateProgIdForType(t), false);
        }

        public void OnConnection(object application)
        {
            HostApplication = application;
        }

        public void OnStartupComplete()
        {
            AddinStartupComplete?.Invoke(this, EventArgs.Empty);
        }

        public void OnBeginShutdown()
        {
            AddinBeginShutdown?.Invoke(this, EventArgs.Empty);
        }

        public void OnItemSend(object item)
        {
            foreach (IComponent c in GetContainer().Components)
            {
                (c as ADXOutlookAppEvents)?.OnItemSend(item);
            }
        }

        public void OnItemAdd(object item, object folder)
        {
            foreach (ADXOutlookItemsEvents events in connections.FindAll(c => c.folder == folder))
            {
                events.ItemAdd(item, folder);
            }
        }

        public bool IsConnected(object folder)
        {
            return connections.Exists(c => c.folder == folder);
        }
    }

    public class ADXOutlookAppEvents : Component
    {
        public ADXOutlookAppEvents(IContainer container)
        {
            container.Add(this);
        }

        public event ADXOlItemSend_EventHandler ItemSend;

        internal void OnItemSend(object item)
        {
            ItemSend?.Invoke(this, new ADXOlItemSendEventArgs(item));
        }
    }

    public abstract class ADXOutlookItemsEvents : IDisposable
    {
        private readonly ADXAddinModule module;
        internal object folder;

        protected ADXOutlookItemsEvents(ADXAddinModule module)
        {
            this.module = module;
        }

        // the stand-in holds no COM object, so it has nothing to release
        public void ConnectTo(object folder, bool releaseFolder)
        {
            // Add-in Express connects the handler to the Outlook events of the folder's items;
            // this stub only records the folder in the module's connections list, which OnItemAdd
            // and IsConnected search. The earlier registration is removed first, so one handler is
            // listed for at most one folder.
            RemoveConnection();
            this.folder = folder;
            module.connections.Add(this);
        }

        public void RemoveConnection()
        {
            module.connections.Remove(this);
            folder = null;
        }

        public void Dispose()
        {
            RemoveConnection();
        }

        public abstract void ItemAdd(object Item, object sourceFolder);
        public abstract void ItemChange(object item, object sourceFolder);
        public abstract void ItemRemove(object sourceFolder);
        public abstract void BeforeFolderMove(object moveTo, object sourceFolder, ADXCancelEventArgs e);
        public abstract void BeforeItemMove(object item, object moveTo, object sourceFolder, ADXCancelEventArgs e);
    }
}
