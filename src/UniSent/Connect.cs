/*
 * Registers an Outlook-only Add-in Express module and, once startup completes, attaches item-add
 * listeners to the default Sent Items folder and to the Sent Items folder of every Exchange
 * account whose delivery store is an Exchange mailbox. ItemSend stamps this machine's name into a
 * named MAPI property on mail, meeting and task-request items. The listeners in
 * OutlookItemsEventsClass1 read that stamp back when the item lands in a Sent folder. The static
 * namespace and current user name set at startup are shared with those listeners, and at shutdown
 * every listener is disconnected and disposed before the namespace is released.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using AddinExpress.MSO;
using Outlook = Microsoft.Office.Interop.Outlook;
namespace UniSent
{
    /// <summary>
    ///   ADD-IN MODULE -
    ///     A designer integration container. 
    ///     It is used to register ADD-IN EXPRESS add-in, used to setup event handlers,
    ///     perform initialization and finalization of the entire add-in.
    /// </summary>
    [ProgId("UniSent.AddinModule")]
    [Guid("FDFF9DD2-4610-48E1-B027-F137307C78AC")]
    public class AddinModule : ADXAddinModule
    {
#region Add-in Express automatic code
        private System.ComponentModel.IContainer components;
        private AddinExpress.MSO.ADXOutlookAppEvents adxOutlookAppEvents1;

        public AddinModule()
        {
            InitializeComponent();
        }

		// required method for Add-in Express - do not modify
		// the method body always returns the components variable
		public override System.ComponentModel.IContainer GetContainer()
		{
			// Creates the container on demand if none exists yet, so callers never get null.
			if (components == null)
				components = new System.ComponentModel.Container();
			return components;
		}

        // necessary to expose this method for Add-in Express
        [ComRegisterFunction]
        public static void AddinRegister(Type t)
        {
            // COM registration and unregistration forward the type to the Add-in Express base
            // helpers.
            ADXRegister(t);
        }
        [ComUnregisterFunction]
        public static void AddinUnregister(Type t)
        {
            ADXUnregister(t);
        }

		// required method for Add-in Express - do not remove
		public override void UninstallControls()
		{
			base.UninstallControls();
		}

        public static AddinModule CurrentInstance
        {
            // The "as" cast yields null when the running module is not an AddinModule.
            get { return ADXAddinModule.CurrentInstance as AddinModule; }
        }
		
		public Outlook._Application OutlookApp
		{
			// Null when the host application does not implement the Outlook application interface.
			get { return this.HostApplication as Outlook._Application; }
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires ItemSend and the startup and shutdown handlers, and limits the add-in to the
        /// Outlook host.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.adxOutlookAppEvents1 = new AddinExpress.MSO.ADXOutlookAppEvents(this.components);
            this.adxOutlookAppEvents1.ItemSend += new AddinExpress.MSO.ADXOlItemSend_EventHandler(this.adxOutlookAppEvents1_ItemSend);
            this.AddinName = "UniSent (DEMO)";
            this.SupportedApps = AddinExpress.MSO.ADXOfficeHostApp.ohaOutlook;
            this.AddinStartupComplete += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinStartupComplete);
            this.AddinBeginShutdown += new AddinExpress.MSO.ADXEvents_EventHandler(this.AddinModule_AddinBeginShutdown);
        }
#endregion

        /// <summary>
        /// itemsEvents only points at the most recently created listener, while iList keeps every
        /// one so shutdown can disconnect each.
        /// </summary>
        private OutlookItemsEventsClass1 itemsEvents = null;
        System.Collections.Generic.List<OutlookItemsEventsClass1> iList = new System.Collections.Generic.List<OutlookItemsEventsClass1>();

        /// <summary>
        /// Named string property that ItemSend writes and ItemAdd reads back to recognize items
        /// sent from this machine.
        /// </summary>
        internal const string sPropOriginatorMachineName = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/OriginatorMachineName/0x0000001F";
        /// <summary>
        /// Named property that SetAuthor fills with sCurrentUserName after an item has been moved.
        /// </summary>
        internal const string sPropAuthor = "http://schemas.microsoft.com/mapi/string/{00020329-0000-0000-C000-000000000046}/Author";
        /// <summary>
        /// Static so the listener class can create recipients and walk the root folders without a
        /// module reference.
        /// </summary>
        internal static Outlook.NameSpace oNS;
        internal static string sCurrentUserName;
        Outlook.MAPIFolder fldDefSent = null;

        private void AddinModule_AddinStartupComplete(object sender, EventArgs e)
        {
            FormSplash f = new FormSplash();
            f.Visible = false;
            f.ShowDialog();
            f.Update();

            // Any failure here is swallowed, which leaves fldDefSent null and skips the
            // default-folder listener below.
            try
            {
                oNS = OutlookApp.GetNamespace("MAPI");
                Outlook.Recipient r = oNS.CurrentUser;
                sCurrentUserName = r.Name;
                r = null;
                fldDefSent = oNS.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderSentMail);
            }
            catch
            {
            }
            if (fldDefSent != null)
            {
                itemsEvents = new OutlookItemsEventsClass1(this);
                iList.Add(itemsEvents);
                // Connects the listener just added so its ItemAdd runs for items arriving in that
                // folder.
                iList[iList.Count - 1].ConnectTo(fldDefSent, true);
            }

            Outlook.Accounts Acs = oNS.Accounts;
            // Only Exchange accounts whose delivery store is of type olExchangeMailbox get an
            // extra listener on that store's Sent folder.
            foreach (Outlook.Account ac in Acs)
            {
                if (ac.AccountType == Outlook.OlAccountType.olExchange)
                {
                    Outlook.Store st = ac.DeliveryStore;
                    if (st.ExchangeStoreType == Outlook.OlExchangeStoreType.olExchangeMailbox)
                    {
                        Outlook.MAPIFolder oFol = null;
                        try
                        {
                            oFol = st.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderSentMail);
                        }
                        catch
                        { }
                        if (oFol != null)
                        {
                            itemsEvents = new OutlookItemsEventsClass1(this);
                            iList.Add(itemsEvents);
                            iList[iList.Count - 1].ConnectTo(oFol, true);
                            oFol = null;
                        }
                    }
                }
            }
        }

        private void AddinModule_AddinBeginShutdown(object sender, EventArgs e)
        {
            // Null entries are skipped; each live listener is disconnected before it is disposed.
            for (int i = 0; i < iList.Count; i++)
            {
                if ((iList[i] != null))
                {
                    iList[i].RemoveConnection();
                    iList[i].Dispose();
                }
            }
            NAR(oNS);
        }

        private void adxOutlookAppEvents1_ItemSend(object sender, ADXOlItemSendEventArgs e)
        {
            Outlook.PropertyAccessor oPA = null;
            string sMsgClass = null;
            // The helper returns a null accessor when reflection fails; the message class comes
            // back upper-cased.
            oPA = GetPropertyAccessorAndMessageClass(e.Item, out sMsgClass);
            if (oPA != null && !string.IsNullOrEmpty(sMsgClass))
            {
                // The bare "IPM.TASKREQUEST" prefix already covers the three task-request
                // variants, so any class starting with IPM.NOTE, IPM.SCHEDULE.MEETING or
                // IPM.TASKREQUEST matches; "IPM.NOTE.SMIME" passes, "IPM.APPOINTMENT" does not.
                if ((sMsgClass.StartsWith("IPM.NOTE") ||
                     sMsgClass.StartsWith("IPM.SCHEDULE.MEETING") ||
                     sMsgClass.StartsWith("IPM.TASKREQUEST.ACCEPT") ||
                     sMsgClass.StartsWith("IPM.TASKREQUEST.DECLINE") ||
                     sMsgClass.StartsWith("IPM.TASKREQUEST.UPDATE")
                   ) ||
                    sMsgClass.StartsWith("IPM.TASKREQUEST")
                   )
                {
                    try
                    {
                        // Written before the message leaves, so the copy saved in a Sent folder
                        // carries this machine's name; failures are ignored.
                        oPA.SetProperty(sPropOriginatorMachineName, System.Environment.MachineName);
                    }
                    catch { }
                }
            }

            NAR(oPA);
        }

        #region helper functions
        /// <summary>
        /// Reads both members late-bound through reflection so it works for any item type;
        /// upper-casing makes the prefix checks case-insensitive, and an exception after the first
        /// read can leave a non-null accessor with a null class.
        /// </summary>
        internal static Outlook.PropertyAccessor GetPropertyAccessorAndMessageClass(object item, out string sRetValue)
        {
            sRetValue = null;
            Outlook.PropertyAccessor pa = null;
            try
            {
                object[] oa = new object[0];
                Type t = item.GetType();
                pa = t.InvokeMember("PropertyAccessor", System.Reflection.BindingFlags.Public |
                                                        System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.GetField, null, item, oa) as Outlook.PropertyAccessor;
                sRetValue = t.InvokeMember("messageClass", System.Reflection.BindingFlags.Public |
                                                            System.Reflection.BindingFlags.GetProperty | System.Reflection.BindingFlags.GetField, null, item, oa).ToString().ToUpper();
                oa = null; t = null;
            }
            catch { }
            return pa;
        }
        internal static void NAR(object o)
        {
            // release com object
            if (o != null)
            {
                try
                {
                    // Calls ReleaseComObject until the wrapper's count reaches zero, but stops
                    // after 51 calls at most.
                    int refsFinal = 1;
                    int i = 0;
                    while (refsFinal > 0)
                    {
                        refsFinal = System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
                        i++;
                        if (i > 50) { break; }
                    }
                }
                finally
                {
                    // Clears only the local parameter; the caller's variable keeps its reference.
                    o = null;
                }
            }
        }
        #endregion
    }
}
