/*
 * Handles items added to a Sent Items folder: a mail, meeting or task-request item whose stamped
 * machine name matches this computer is moved to the Sent Items folder of the Exchange store whose
 * entry ID contains the item's sender address, then its Author property is set to the current user
 * and it is saved. GetRightSentItemsFolder derives that address from a binary item property,
 * resolving "SMTP:" forms through a recipient, and scans the namespace's root folders for the
 * matching mailbox store. The stamp and Author property names, the namespace and the user name all
 * come from AddinModule. Every COM object taken along the way is released with AddinModule.NAR,
 * and the remaining folder and item events are left empty.
 */
using System;
using AddinExpress.MSO;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace UniSent
{
    /// ADX Outlook Items Events Class
    public class OutlookItemsEventsClass1 : ADXOutlookItemsEvents
    {
        /// <summary>
        /// The module is handed to the Add-in Express base, which manages the connection made by
        /// ConnectTo.
        /// </summary>
        public OutlookItemsEventsClass1(ADXAddinModule module)
            : base(module)
        {
        }

        #region ADXOutlookItemsEvents implementation
        public override void ItemAdd(object Item, object sourceFolder)
        {
            // Stays null unless the stamp is read, and a null never compares equal to a non-empty
            // machine name, so unstamped items are left in place.
            string sOriginatorMachineName = null;
            Outlook.PropertyAccessor oPa = null;
            Outlook.MailItem oMailItem = null;
            Outlook.MeetingItem oMeetItem = null;
            Outlook.TaskRequestItem oTaskItem = null;
            Outlook.TaskRequestAcceptItem oTaskItemAccept = null;
            Outlook.TaskRequestDeclineItem oTaskItemDecline = null;
            Outlook.TaskRequestUpdateItem oTaskItemUpdate = null;
            Outlook.MAPIFolder oFol = null;

            string sComp = null;
            try
            {
                // If the machine name cannot be read or is empty, the item is not touched and only
                // the releases at the end run.
                sComp = System.Environment.MachineName;
            }
            catch { }
            if (!string.IsNullOrEmpty(sComp))
            {
                // check for existence and valid value of the proper property
                string sMsgClass = null;
                oPa = AddinModule.GetPropertyAccessorAndMessageClass(Item, out sMsgClass);
                if (oPa != null && !string.IsNullOrEmpty(sMsgClass))
                {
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
                            // GetProperty throws when the item carries no stamp; the exception is
                            // swallowed and the name stays null.
                            sOriginatorMachineName = oPa.GetProperty(AddinModule.sPropOriginatorMachineName).ToString();
                        }
                        catch { }
                    }
                }

                // Comparison ignores case: a stamp of "pc01" matches machine "PC01", whereas an
                // item stamped elsewhere clears the accessor and is not moved.
                if (string.Compare(sOriginatorMachineName, sComp, true) != 0)
                {
                    oPa = null;
                }

                if (oPa != null)
                {
                    oFol = GetRightSentItemsFolder(oPa);
                }

                if (oFol != null)
                {
                    try
                    {
                        // The specific task-request prefixes are tested before the bare
                        // "IPM.TASKREQUEST" so accept, decline and update items get their own
                        // casts; the bare branch takes whatever remains.
                        if (sMsgClass.StartsWith("IPM.NOTE"))
                        {
                            oMailItem = (Outlook.MailItem)Item;
                            // Move returns the item in the destination folder, so the accessor is
                            // re-read from that moved item and Author is written there before
                            // saving.
                            oMailItem = (Outlook.MailItem)oMailItem.Move(oFol);
                            oPa = oMailItem.PropertyAccessor;
                            // SetAuthor returns true whenever the accessor exists, so the item is
                            // saved even if writing Author failed.
                            if (SetAuthor(oPa))
                            {
                                oMailItem.Save();
                            }
                        }
                        else if (sMsgClass.StartsWith("IPM.SCHEDULE.MEETING"))
                        {
                            oMeetItem = (Outlook.MeetingItem)Item;
                            oMeetItem = (Outlook.MeetingItem)oMeetItem.Move(oFol);
                            oPa = oMeetItem.PropertyAccessor;
                            if (SetAuthor(oPa))
                            {
                                oMeetItem.Save();
                            }
                        }
                        else if (sMsgClass.StartsWith("IPM.TASKREQUEST.ACCEPT"))
                        {
                            oTaskItemAccept = (Outlook.TaskRequestAcceptItem)Item;
                            oTaskItemAccept = (Outlook.TaskRequestAcceptItem)oTaskItemAccept.Move(oFol);
                            oPa = oTaskItemAccept.PropertyAccessor;
                            if (SetAuthor(oPa))
                            {
                                oTaskItemAccept.Save();
                            }
                        }
                        else if (sMsgClass.StartsWith("IPM.TASKREQUEST.DECLINE"))
                        {
                            oTaskItemDecline = (Outlook.TaskRequestDeclineItem)Item;
                            oTaskItemDecline = (Outlook.TaskRequestDeclineItem)oTaskItemDecline.Move(oFol);
                            oPa = oTaskItemDecline.PropertyAccessor;
                            if (SetAuthor(oPa))
                            {
                                oTaskItemDecline.Save();
                            }
                        }
                        else if (sMsgClass.StartsWith("IPM.TASKREQUEST.UPDATE"))
                        {
                            oTaskItemUpdate = (Outlook.TaskRequestUpdateItem)Item;
                            oTaskItemUpdate = (Outlook.TaskRequestUpdateItem)oTaskItemUpdate.Move(oFol);
                            oPa = oTaskItemUpdate.PropertyAccessor;
                            if (SetAuthor(oPa))
                            {
                                oTaskItemUpdate.Save();
                            }
                        }
                        else if (sMsgClass.StartsWith("IPM.TASKREQUEST"))
                        {
                            oTaskItem = (Outlook.TaskRequestItem)Item;
                            oTaskItem = (Outlook.TaskRequestItem)oTaskItem.Move(oFol);
                            oPa = oTaskItem.PropertyAccessor;
                            if (SetAuthor(oPa))
                            {
                                oTaskItem.Save();
                            }
                        }
                    }
                    catch { }
                }
            }
            // Releases everything obtained here, including the moved items and the folder returned
            // by GetRightSentItemsFolder.
            AddinModule.NAR(oPa);
            AddinModule.NAR(oMailItem);
            AddinModule.NAR(oMeetItem);
            AddinModule.NAR(oTaskItem);
            AddinModule.NAR(oTaskItemAccept);
            AddinModule.NAR(oTaskItemDecline);
            AddinModule.NAR(oTaskItemUpdate);
            AddinModule.NAR(oFol);
        }

        /// <summary>
        /// Returns false only for a null accessor; a failed SetProperty still yields true.
        /// </summary>
        private bool SetAuthor(Outlook.PropertyAccessor oPa)
        {
            bool bRetValue = false;
            if (oPa != null)
            {
                bRetValue = true;
                try
                {
                    oPa.SetProperty(AddinModule.sPropAuthor, AddinModule.sCurrentUserName);
                }
                catch { }
            }
            return bRetValue;
        }

        private Outlook.MAPIFolder GetRightSentItemsFolder(Outlook.PropertyAccessor oPa)
        {
            Outlook.Recipient rp = null;
            Outlook.PropertyAccessor oPaStore = null;
            Outlook.Store oStore = null;
            Outlook.Folders oFols = null;
            Outlook.MAPIFolder oFol = null;
            byte[] btRetVal = null;
            string sSMTP = null;
            try
            {
                // Reads a binary item property by tag; a missing property throws and leaves the
                // array null.
                btRetVal = (byte[])oPa.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x003B0102");
            }
            catch { }
            if (btRetVal != null)
            {
                try
                {
                    // Decodes the bytes as ASCII, drops NUL characters and upper-cases, so a
                    // wide-character value reduces to plain text.
                    sSMTP = System.Text.Encoding.ASCII.GetString(btRetVal).Replace("\0", "").ToUpper();
                }
                catch { }
                btRetVal = null;
            }
            if (!string.IsNullOrEmpty(sSMTP))
            {
                // An "EX:" value keeps the remainder as is; any other prefix is kept whole.
                if (sSMTP.StartsWith("EX:"))
                {
                    sSMTP = sSMTP.Substring(3);
                }
                else if (sSMTP.StartsWith("SMTP:"))
                {
                    // For "SMTP:X" the remainder X is resolved through a recipient and replaced by
                    // its upper-cased address; if it does not resolve, sSMTP becomes null and no
                    // folder is returned.
                    sSMTP = sSMTP.Substring(5);

                    rp = null;
                    try
                    {
                        rp = AddinModule.oNS.CreateRecipient(sSMTP);
                    }
                    catch { }
                    if (rp != null)
                    {
                        sSMTP = null;
                        rp.Resolve();
                        if (rp.Resolved)
                        {
                            sSMTP = rp.Address.ToUpper();
                        }
                    }
                }
            }

            if (!string.IsNullOrEmpty(sSMTP))
            {
                try
                {
                    // The namespace's root folders are walked one by one, reading each folder's
                    // store.
                    oFols = AddinModule.oNS.Folders;
                }
                catch { }
                if (oFols != null)
                {
                    foreach (Outlook.MAPIFolder f in oFols)
                    {
                        oStore = null;
                        try
                        {
                            oStore = f.Store;
                        }
                        catch { }
                        if (oStore != null)
                        {
                            // Defaults to olPrimaryExchangeMailbox if reading the type fails,
                            // which the test below rejects, so such a store is skipped.
                            Outlook.OlExchangeStoreType oExStoreType = Outlook.OlExchangeStoreType.olPrimaryExchangeMailbox;
                            try
                            {
                                oExStoreType = oStore.ExchangeStoreType;
                            }
                            catch { }

                            // Only Exchange mailbox and additional Exchange mailbox stores are
                            // candidates.
                            if (oExStoreType == Outlook.OlExchangeStoreType.olExchangeMailbox || oExStoreType == Outlook.OlExchangeStoreType.olAdditionalExchangeMailbox)
                            {
                                // Stores whose StoreID contains this hex sequence are skipped.
                                bool bExchangeGuidStore = oStore.StoreID.Contains("00450078006300680061006E006700650047007500690064002B00");
                                if (!bExchangeGuidStore)
                                {
                                    string sStoreEntryID = "";
                                    oPaStore = null;
                                    try
                                    {
                                        oPaStore = oStore.PropertyAccessor;
                                    }
                                    catch { }
                                    if (oPaStore != null)
                                    {
                                        btRetVal = null;
                                        try
                                        {
                                            // The store's binary property is decoded the same way
                                            // as the item's, so both sides are upper-case text for
                                            // the substring test.
                                            btRetVal = (byte[])oPaStore.GetProperty("http://schemas.microsoft.com/mapi/proptag/0x0FFB0102");
                                        }
                                        catch { }
                                        if (btRetVal != null)
                                        {
                                            try
                                            {
                                                sStoreEntryID = System.Text.Encoding.ASCII.GetString(btRetVal).Replace("\0", "").ToUpper();
                                            }
                                            catch { }
                                        }

                                        // Matches when the decoded store ID contains the sender
                                        // text; if the property was missing the ID stays "" and
                                        // cannot match the non-empty sSMTP.
                                        if (sStoreEntryID.Contains(sSMTP))
                                        {
                                            try
                                            {
                                                oFol = oStore.GetDefaultFolder(Outlook.OlDefaultFolders.olFolderSentMail);
                                            }
                                            catch { }
                                            // The loop stops at the first matching store even if
                                            // reading its Sent folder failed, in which case null
                                            // is returned.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The found folder is not released here because it is returned; ItemAdd releases it
            // after the move.
            btRetVal = null;
            AddinModule.NAR(rp);
            AddinModule.NAR(oPaStore);
            AddinModule.NAR(oStore);
            AddinModule.NAR(oFols);
            return oFol;
        }

        /// <summary>
        /// The remaining item and folder events need no handling, so these overrides do nothing.
        /// </summary>
        public override void ItemChange(object item, object sourceFolder)
        {
        }

        public override void ItemRemove(object sourceFolder)
        {
        }

        public override void BeforeFolderMove(object moveTo, object sourceFolder, ADXCancelEventArgs e)
        {
        }

        public override void BeforeItemMove(object item, object moveTo, object sourceFolder, ADXCancelEventArgs e)
        {
        }
        #endregion
    }
}
