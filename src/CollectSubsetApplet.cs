/*
 * Runs a modal page that sends a parent's chosen accounts, or the chosen line items of those
 * accounts, into collections or lien processing, or clears their eligibility for it. InitView
 * stores the action and two parallel lists (account keys and account numbers) in page state and
 * opens one of two popups. InitialLoad then relabels the controls for that action and, in the
 * Specific modes, shows the first account's line items. OnClickCollectLienAccounts checks the
 * scheme against the collections delinquency setup. It then loops over every account, or processes
 * the selected grid rows of the current account, and collects skipped keys in state. Removal and
 * completion go through message boxes whose callbacks finish the work and close the view; after a
 * bulk run the skipped keys are returned to the parent.
 */
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.ReportParameters;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Utilities;
using MessageBoxType = Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType;
using MessageBoxButton = Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxButton;
using System;
using System.Collections;
using System.Data;

namespace Welririx.Billing
{
    /// <summary>
    /// Applet that sends a subset of accounts or line items to collections or lien
    /// </summary>
    //****Resource File Entries --Start
    //<Strings xml:lang="en">
    //<String Key="BudgetBillingAccount">Selected account is assigned to Budget Billing. The selected Collections processing type will skip over these accounts. Click OK to continue processing the Collections actions using only accounts NOT in Budget Billing.</String>
    //<String Key="RemoveCollect">You are about to remove selected account(s) from Collect Accounts page. They will be filtered out of the subset all together. Do you want to continue?</String>
    //<String Key="RemoveLien">You are about to remove selected account(s) from Lien Accounts page. They will be filtered out of the subset all together. Do you want to continue?</String>
    //<String Key="RemoveCollectSpecific">You are about to remove selected line item(s) from Collect Specific Line Items page. They will be filtered out of the subset all together. Do you want to continue?</String>
    //<String Key="RemoveLienSpecific">You are about to remove selected line item(s) from Lien Specific Line Items page. They will be filtered out of the subset all together. Do you want to continue?</String>
    //<String Key="LessCollsOrLienEntryAmount">Selected line item(s) have total amount {0} and it is less than minimum threshold of {1}.  Please let us know if you would like to continue.</String>
    //<String Key="LeftNoCollect">Account collect process completed. No more accounts left to process..</String>
    //<String Key="LeftNoLien">Account lien process completed. No more accounts left to process..</String>
    //<String Key="NOLINEITEMSELECTED">No line item selected for Lien.  Please let us know if you would like to continue.</String>
    //<String Key="SkippedDuetoBB">  However some of the accounts were skipped as they have pending state setup for Budget Billing</String>
    //<String Key="SchemeNotFound">Scheme not found.</String>
    //<String Key="SCHEMENOTSELECTED">Please select a valid scheme code from the lookup window to continue.</String>
    //<String Key="CollectCompleted">Accounts collect process completed. {0} accounts were skipped due to Lien attribute or Pending Line Item processing with a pending state of "Hold for L" or "Plan Payment".</String>
    //<String Key="LienCompleted">Accounts lien process completed. {0} accounts were skipped due to Lien attribute or Pending Line Item processing with a pending state of "Hold for C" or "Stop".</String>
    //<String Key="SkippedAcctsWithLessCollsOrLienEntryAmt">Accounts collect process completed. Accounts were skipped due to total amount being less than {0}</String>
    //<String Key="SkippedWarnAcctsWithLessCollsOrLienEntryAmt">Accounts collect process completed. Accounts were skipped due to accounts being flagged as warn and total amount being less than {0}</String>
    //</Strings>
    //****Resource File Entries --End
    public class CollectSubsetApplet : ChildVisualApplet
    {
        #region Constants

        /// <summary>
        /// Numeric codes attached to the error Results this applet builds, so callers can tell the
        /// kind of failure (missing component, failed load or operation, missing control, missing
        /// data) apart from the message text.
        /// </summary>
        public struct ResultCodesApplet
        {
            public const long NULLComponent = 0;
            public const long NULLGridState = 1;
            public const long FAILEDOperation = 2;
            public const long DUPLICATERecord = 3;
            public const long NOTFOUNDControl = 4;
            public const long SystemExceptions = 5;
            public const long NOTFOUNDData = 6;
        };

        /// <summary>
        /// Monikers passed to NewComponent to create business components by name. Only the account
        /// and pending-state-setup monikers are passed in this class; the bill and line item
        /// components are created through the generic NewComponent instead.
        /// </summary>
        private const string m_ACCOUNT_Moniker = "Welririx.Billing.Account";
        private const string m_BILL_Moniker = "Welririx.Billing.Bill";
        private const string m_BILLCollection_Moniker = "Welririx.Billing.BillCollection";
        private const string m_LINEITEM_Moniker = "Welririx.Billing.LineItem";
        private const string m_LINEITEMCollection_Moniker = "Welririx.Billing.LineItemCollection";
        private const string m_LIPSSetup_Moniker = "Welririx.Billing.LineItemPendingStatesSetupCollection";


        /// <summary>
        /// Key under which SetDefaultValues registers the pending-state setup collection in
        /// CompList.
        /// </summary>
        private const string m_LineItemPendingStatesSetups = "LineItemPendingStatesSetups";
        /// <summary>
        /// The Collect and Lien actions share the all-accounts popup; CollectSpecific and
        /// LienSpecific share the per-account line item popup.
        /// </summary>
        private const string m_CollectLienAllPOPUP = "CollectLienAll.aspx";
        private const string m_CollectLienSpecificPOPUP = "CollectLienSpecific.aspx";
        private const string m_LINEITEMS_GridID = "grdLineItems";

        /// <summary>
        /// Size of the all-accounts popup opened by InitView for Collect and Lien.
        /// </summary>
        const int m_Width = 500;
        const int m_Height = 400;

        const int m_WidthSpecific = 665;
        /// <summary>
        /// Height of the Specific popup; InitView passes it together with a literal width of 765.
        /// </summary>
        const int m_HeightSpecific = 670;

        //STATES
        private const string m_STATE_Action = "Action";
        /// <summary>
        /// State keys. The AccountKeys and AccountNumbers lists are parallel: index i of one
        /// belongs to index i of the other. Navigation reads both at the same index and removal
        /// deletes the same index from both, so they must always be changed together.
        /// </summary>
        private const string m_STATE_AccountKeys = "AccountKeys";
        private const string m_STATE_AccountNumbers = "AccountNumbers";
        private const string m_STATE_CurrentAccountKey = "CurrentAccountKey";
        /// <summary>
        /// The current account key is kept in state between postbacks so that Next, Previous,
        /// processing and removal in the Specific modes all act on the account being shown.
        /// </summary>
        private const string m_STATE_LineItemsForCurrentAccount = "LineItems";
        private const string m_SkippedAccounts = "SkippedAccounts";

        #endregion Constants
        #region Member Variables

        /// <summary>
        /// Text substituted for "{0}" in the next message shown. DisplayMessage and the bulk
        /// completion path clear it once it has been used, so it never carries over into a later
        /// message.
        /// </summary>
        string m_sCustomMsg = NullDefault.StringDefault;
        #endregion Member Variables

        public CollectSubsetApplet()
        {
        }

        /// <summary>
        /// List of account keys skipped during a bulk Collect or Lien run, kept in page state.
        /// OnConfirmSuccess hands these keys to the parent when the modal closes.
        /// </summary>
        private ArrayList SkippedAccounts
        {
            get
            {
                // The getter creates and stores an empty list when none is in state, so callers
                // can call Clear, Add and Count without checking for null.
                ArrayList SkippedAccounts = GetStateValue<ArrayList>(m_SkippedAccounts);
                if (SkippedAccounts == null)
                {
                    SkippedAccounts = new ArrayList();
                    SaveStateValue(m_SkippedAccounts, SkippedAccounts);
                }
                return SkippedAccounts;
            }
            set
            {
                SaveStateValue(m_SkippedAccounts, value);
            }
        }
        #region SELF FUNCTIONS

        #region BASE FUNCTIONS

        /// <summary>
        /// Set any inital default values 
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            // The pending-state setup collection is only registered when the base defaults succeed
            // and the component could be created.
            result += base.SetDefaultValues();
            if (result.IsSuccess)
            {
                ILineItemPendingStatesSetupCollection lips = NewComponent(m_LIPSSetup_Moniker, CurrentUser) as ILineItemPendingStatesSetupCollection;
                if (lips != null)
                {
                    CompList.Add(m_LineItemPendingStatesSetups, lips);
                }
            }
            // The skipped list is reset whatever the base result was, so a new session of the
            // applet never starts with keys left from an earlier run.
            SkippedAccounts = new ArrayList();
            return result;
        }

        /// <summary>
        /// Any cleanup for state values..
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            // Removes every state key this applet writes before the base cleanup runs, so values
            // from one popup session cannot leak into the next one.
            ClearStateValue(m_STATE_Action);
            ClearStateValue(m_STATE_AccountKeys);
            ClearStateValue(m_STATE_AccountNumbers);
            ClearStateValue(m_STATE_CurrentAccountKey);
            ClearStateValue(m_STATE_LineItemsForCurrentAccount);
            ClearStateValue(m_SkippedAccounts);
            base.CleanUpStateSettings();
        }
        #endregion BASE FUNCTIONS

        /// <summary>
        /// This method will be called from parent applet to take the action for the subsequent processing
        /// </summary>
        /// <param name="p_objAction">PageAction</param>
        /// <returns></returns>
        public Result InitView(object p_objAction, object p_objAccountKeys, object p_objAccountNumbers)
        {
            // Entry point called by the parent applet. A null action does nothing. An action
            // outside the four cases still saves its state but opens no window.
            Result result = Result.Success;
            if (p_objAction != null)
            {
                // The action and both lists must be in state before the popup opens, because
                // InitialLoad and every later handler read them back from state rather than taking
                // parameters.
                SaveStateValue(m_STATE_Action, p_objAction);
                SaveStateValue(m_STATE_AccountKeys, p_objAccountKeys);
                SaveStateValue(m_STATE_AccountNumbers, p_objAccountNumbers);
                switch ((PageAction)p_objAction)
                {
                    case PageAction.Collect:
                        // Collect and Lien open the 500 by 400 all-accounts page. The two Specific
                        // actions open the larger line item page at 765 by 670.
                        result += OpenModalWindow(this.PagePath + "/" + m_CollectLienAllPOPUP, m_Width, m_Height, "Collect Subset Page");
                        break;
                    case PageAction.CollectSpecific:
                        result += OpenModalWindow(this.PagePath + "/" + m_CollectLienSpecificPOPUP, 765, m_HeightSpecific, "Collect Specific Subset Page");
                        break;
                    case PageAction.Lien:
                        result += OpenModalWindow(this.PagePath + "/" + m_CollectLienAllPOPUP, m_Width, m_Height, "Lien Subset Page");
                        break;
                    case PageAction.LienSpecific:
                        result += OpenModalWindow(this.PagePath + "/" + m_CollectLienSpecificPOPUP, 765, m_HeightSpecific, "Lien Specific Subset Page");
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// This method will be called on the first load of the page.
        /// </summary>
        protected override Result InitialLoad()
        {
            // Runs once when the popup page first loads and adapts one shared page layout to the
            // stored action.
            Result result = Result.Success;
            result += base.InitialLoad();
            if (result.IsSuccess)
            {
                Button btnCollectLienAccounts = (Button)FindControl("btnCollectLien");
                GroupArea gaPageTitle = (GroupArea)FindControl("gaHeader");
                EditBox ebScheme = (EditBox)FindControl("ebScheme");
                EditBox ebStatus = (EditBox)FindControl("ebStatus");

                GroupArea gaLienRB = (GroupArea)FindControl("gaRadioButtons");
                RadioButton rcSkipAccount = (RadioButton)FindControl("rcSkipAccount");
                RadioButton rcLienWarnAccount = (RadioButton)FindControl("rcIncludeWarnAccount");
                RadioButton rcSkipLineItemWarn = (RadioButton)FindControl("rcSkipWarnLineItem");

                // The action saved by InitView decides the titles, labels and limits.
                PageAction pAction = (PageAction)GetStateValue(m_STATE_Action);
                switch (pAction)
                {
                    case PageAction.Collect:
                        gaPageTitle.Title = "Collect Accounts";
                        ebScheme.LabelText = "Collection Scheme";
                        ebStatus.LabelText = "Collection Status";
                        // Collection status codes may be up to 10 characters; the Lien branches
                        // below cap the status at 6.
                        ebStatus.MaxLength = 10;
                        break;
                    case PageAction.CollectSpecific:
                        gaPageTitle.Title = "Collect Specific Line Items";
                        ebScheme.LabelText = "Collection Scheme";
                        ebStatus.LabelText = "Collection Status";
                        ebStatus.MaxLength = 10;
                        break;
                    case PageAction.Lien:
                        gaPageTitle.Title = "Lien Accounts";
                        btnCollectLienAccounts.TooltipText = "Lien";
                        ebScheme.LabelText = "Lien Scheme";
                        // Lien modes fix the scheme code to "Liens" and disable the box, so the
                        // user cannot pick another scheme for a lien.
                        ebScheme.Text = "Liens";
                        ebScheme.Enabled = false; //make this field inactive
                        ebStatus.LabelText = "Lien Status";
                        ebStatus.MaxLength = 6;

                        // Only the all-accounts Lien page relabels the three Warn radio buttons.
                        // Collect keeps the labels defined on the page. The two Specific modes
                        // ignore the buttons, because their processing path never reads them.
                        gaLienRB.Title = "Specify processing option for line items that Warn prior to Lien:";
                        rcSkipAccount.Text = "Do not lien accounts with Warn line items";
                        rcLienWarnAccount.Text = "Lien all accounts and line items";
                        rcSkipLineItemWarn.Text = "Lien all accounts but exclude Warn line items";
                        break;
                    case PageAction.LienSpecific:
                        gaPageTitle.Title = "Lien Specific Line Items";
                        btnCollectLienAccounts.TooltipText = "Lien";
                        ebScheme.LabelText = "Lien Scheme";
                        ebScheme.Text = "Liens";
                        ebScheme.Enabled = false; //make this field inactive
                        ebStatus.LabelText = "Lien Status";
                        ebStatus.MaxLength = 6;
                        break;
                }
                // In the Specific modes the page starts on the first account, index 0.
                // ManageAccountNavigation loads its line items and disables the Previous button
                // there.
                if (pAction == PageAction.CollectSpecific || pAction == PageAction.LienSpecific)
                {
                    ArrayList arAccountKeys = (ArrayList)GetStateValue(m_STATE_AccountKeys);
                    ArrayList arAccountNumbers = (ArrayList)GetStateValue(m_STATE_AccountNumbers);
                    result += ManageAccountNavigation(arAccountKeys, arAccountNumbers, 0);
                }
            }
            return result;
        }

        /// <summary>
        /// This method is called when the user clicks the cancel X button in the upper right corner of the modal window.
        /// </summary>
        public Result OnCloseWindow()
        {
            // Closes the popup without returning any values to the parent.
            Result result = Result.Success;
            result += CloseModalView();
            return result;
        }

        #region COLLECTIONS SCHEME POPUP EVENTS

        /// <summary>
        /// This method is called when the user clicks the look up button on Collections Scheme Code field.
        /// </summary>
        public Result OnClickCollectionSchemePopup()
        {
            // The current scheme text, trimmed, is passed to the search applet as its starting
            // value. OnCollectionSchemePopupClosed receives the choice.
            Result result = Result.Success;
            string sCode = GetControlValueContaining("ebScheme").ToString().Trim();
            result += CallChildApplet("Welririx.Billing.CollectionsSchemeSearchApplet", new EventDelegate(OnCollectionSchemePopupClosed), sCode);
            return result;
        }

        /// <summary>
        /// Callback method when Collection Scheme popup is closed
        /// </summary>
        /// <param name="objParam">GridState, containing schemeDescription,Code ,Key,SchemeKey</param>
        public Result OnCollectionSchemePopupClosed(params object[] objParam)
        {
            Result result = Result.Success;
            // Nothing changes when the popup returns no parameters or no selected row. Otherwise
            // the first cell of the first selected row becomes the scheme code.
            if (objParam != null && objParam.Length > 0)
            {
                GridState gs = objParam[0] as GridState;
                if (gs.SelectedRows.Count > 0)
                {
                    result += SetControlValueContaining("ebScheme", gs.SelectedRows[0].Cells[0].Value);
                }
            }
            return result;
        }
        #endregion COLLECTIONS SCHEME POPUP EVENTS

        /// <summary>
        /// Main action handler. It runs only when the page controls validate. It then loads the
        /// collections delinquency setup, checks that the entered scheme exists for the first
        /// delinquency group and has at least one milestone, and branches on the stored action.
        /// Collect and Lien process every stored account and report skips. The Specific actions
        /// process the line items selected in the grid for the current account only.
        /// </summary>
        public Result OnClickCollectLienAccounts()
        {
            Result result = Result.Success;
            if (ValidatePageControls())
            {
                int iSkippedProcessDuetoBB = 0;
                ArrayList arLienAccountKeys = null;
                // The custom message text is reset at the start of each run, so only text produced
                // during this run can fill "{0}".
                m_sCustomMsg = NullDefault.StringDefault;
                bool bSkippedThisAccount;
                string sScheme = Converter.CastToString(GetControlValueContaining("ebScheme"));
                string sStatus = Converter.CastToString(GetControlValueContaining("ebStatus"));
                decimal dcEntryAmount = NullDefault.DecimalDefault;
                bool bSchemeHasMilestone = NullDefault.BoolDefault;
                PageAction paAction = (PageAction)GetStateValue(m_STATE_Action);
                //begin: validate the entered information and regarding the scheme information
                IDelinquencySetup delSetup = NewComponent("Welririx.Billing.DelinquencySetup", CurrentUser) as IDelinquencySetup;
                // The delinquency setup supplies both the minimum entry amount and the group key
                // the scheme lookup needs.
                if (delSetup != null)
                {
                    DBOperativeCollection opCol = new DBOperativeCollection();
                    // Only the setup record flagged as the collections record (value "Y") is
                    // loaded. Lien runs use the same record.
                    opCol.Add(new IDOperativeByCommonID("Billing", "DelinquencySetup.IsCollectionsRecord", ComparisonOperator.Equals, "Y"));
                    result += delSetup.Load(opCol);
                    if (result.IsSuccess)
                    {
                        // A successful load can still report no data, so that case is checked
                        // separately and turned into a NOTFOUNDData error.
                        if (!result.IsNoDataFound)
                        {
                            // Only the first delinquency group of the setup is consulted, for both
                            // the minimum amount and the scheme's group key.
                            dcEntryAmount = delSetup.DelinquencyGroups[0].MinimumEntryAmount;
                            int iGroupKey = delSetup.DelinquencyGroups[0].GroupKey;
                            result += ValidateScheme(sScheme, iGroupKey, out bSchemeHasMilestone);
                        }
                        else
                        {
                            result += new Result(this, ResultCodesApplet.NOTFOUNDData, ResultSeverity.Error, "No CollectionsSetup record found in OnClickCollectLienAccounts(). " + result.Description);
                        }
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Failed to load CollectionsSetup record in OnClickCollectLienAccounts(). " + result.Description);
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Failed to Instantiate DelinquencySetup object in OnClickCollectLienAccounts(). " + result.Description);
                }
                //end: validate the entered information and regarding the scheme information

                if (result.IsSuccess)
                {
                    // A scheme with no milestones is treated as invalid, and the INVALIDSCHEME
                    // message is shown instead of processing.
                    if (bSchemeHasMilestone)
                    {
                        bool bSkipWarnLineItem;
                        bool bSkipWarnAccount;
                        switch (paAction)
                        {
                            case (PageAction.Collect):
                            case (PageAction.Lien):
                                //iterate to process all the account keys.
                                arLienAccountKeys = (ArrayList)GetStateValue(m_STATE_AccountKeys);
                                // The skipped list is cleared before the loop, so the final
                                // message and OnConfirmSuccess only see accounts skipped in this
                                // run.
                                SkippedAccounts.Clear();
                                // The three radio buttons map onto these two flags. "Skip account"
                                // sets the first, "skip Warn line item" sets the second, and the
                                // include option leaves both false.
                                bSkipWarnAccount = (bool)GetControlValueContaining("rcSkipAccount");
                                bSkipWarnLineItem = (bool)GetControlValueContaining("rcSkipWarnLineItem");
                                // Accounts are processed in stored order, and the loop stops at
                                // the first failure.
                                for (int iAccountKeyIndex = 0; iAccountKeyIndex < arLienAccountKeys.Count; iAccountKeyIndex++)
                                {
                                    bSkippedThisAccount = false;
                                    int iAccountKey = Converter.CastToInt(arLienAccountKeys[iAccountKeyIndex]);
                                    // Either Warn option asks the budget billing check to skip
                                    // accounts whose budget billing action is Warn.
                                    result += ValidateBBPendingStateSetup(iAccountKey, bSkipWarnLineItem || bSkipWarnAccount, paAction, ref bSkippedThisAccount);

                                    if (result.IsSuccess)
                                    {
                                        // Accounts skipped for budget billing are only counted and
                                        // never added to SkippedAccounts. So the parent is not
                                        // told about them, but the final message is.
                                        if (!bSkippedThisAccount)
                                        {
                                            // Passing null line item keys makes
                                            // ProcessCollectLienAccounts look up the account's
                                            // unpaid line items itself, applying the minimum entry
                                            // amount and the Warn flags.
                                            result += ProcessCollectLienAccounts(iAccountKey, sScheme, sStatus, dcEntryAmount, null, paAction, bSkipWarnAccount, bSkipWarnLineItem, out bSkippedThisAccount);
                                        }
                                        else
                                        {
                                            iSkippedProcessDuetoBB++;
                                            continue;
                                        }
                                    }
                                    // A failure from either the budget billing check or the
                                    // processing ends the loop, leaving later accounts untouched.
                                    if (!result.IsSuccess)
                                    {
                                        break;
                                    }
                                    // An account with no qualifying line items comes back as
                                    // skipped; for example, its total was below the minimum
                                    // amount.
                                    if (bSkippedThisAccount)
                                    {
                                        SkippedAccounts.Add(iAccountKey);
                                    }
                                }
                                // After a failed run, this leaves the switch before any completion
                                // message is built, so only the failed Result goes back to the
                                // caller.
                                if (!result.IsSuccess)
                                {
                                    break;
                                }

                                // Picks the completion message. Skips caused by the minimum amount
                                // take priority, and the Warn variant applies when either Warn
                                // option was chosen.
                                string sMessageID = NullDefault.StringDefault;
                                if (SkippedAccounts.Count > 0)
                                {
                                    if (bSkipWarnAccount || bSkipWarnLineItem)
                                    {
                                        result += ServerApplication.Strings.LoadLocalString(ref sMessageID, this, "SkippedWarnAcctsWithLessCollsOrLienEntryAmt");
                                        if (sMessageID.Length > 0)
                                        {
                                            // The minimum amount is formatted as currency before
                                            // it goes into the loaded text. In this branch
                                            // sMessageID therefore already holds message text, not
                                            // a resource key.
                                            sMessageID = string.Format(sMessageID, dcEntryAmount.ToString("C"));
                                        }
                                    }
                                    else
                                    {
                                        result += ServerApplication.Strings.LoadLocalString(ref sMessageID, this, "SkippedAcctsWithLessCollsOrLienEntryAmt");
                                        if (sMessageID.Length > 0)
                                        {
                                            sMessageID = string.Format(sMessageID, dcEntryAmount.ToString("C"));
                                        }
                                    }
                                }
                                else
                                {
                                    // With nothing skipped at all, the key is built from the
                                    // action name, for example PageAction.Lien gives
                                    // "LienCompleted".
                                    if (iSkippedProcessDuetoBB == 0)
                                    {
                                        sMessageID = Enum.GetName(typeof(PageAction), paAction) + "Completed";
                                        if (m_sCustomMsg.Length > 0)
                                        {
                                            // Custom text is cut at its last comma and "WithMsg"
                                            // is appended to the key. For example "101, 102,"
                                            // becomes "101, 102" and the key becomes
                                            // "CollectCompletedWithMsg".
                                            m_sCustomMsg = m_sCustomMsg.Substring(0, m_sCustomMsg.LastIndexOf(','));
                                            sMessageID = sMessageID + "WithMsg";
                                        }
                                    }
                                    else
                                    {
                                        // Every skip in this run came from budget billing, so a
                                        // dedicated key is used.
                                        sMessageID = "SkippedDuetoBBAlone";
                                    }
                                }
                                //Case of skipping accounts due to "Budget Billling" and also Collect pending state
                                if (SkippedAccounts.Count > 0 && iSkippedProcessDuetoBB > 0)
                                {
                                    // When both kinds of skip happened, a trailing period is
                                    // removed and the budget billing note is appended to the
                                    // current value.
                                    sMessageID = sMessageID.TrimEnd('.');
                                    sMessageID = sMessageID + ServerApplication.Strings.LoadLocalString("SkippedDuetoBB", this);
                                }
                                // sEditedMsg is seeded with sMessageID, and sMessageID is also the
                                // key of the lookup that follows.
                                string sEditedMsg = sMessageID;
                                result += ServerApplication.Strings.LoadLocalString(ref sEditedMsg, this, sMessageID);
                                if (result.IsSuccess)
                                {
                                    // Any custom text fills "{0}" and is then cleared. The OK box
                                    // calls OnConfirmSuccess, which closes the modal and returns
                                    // the skipped keys.
                                    sEditedMsg = sEditedMsg.Replace("{0}", m_sCustomMsg);
                                    m_sCustomMsg = string.Empty;
                                    result += OpenMessageBox(sEditedMsg, MessageBoxType.Error, new EventDelegate(OnConfirmSuccess), MessageBoxButton.OK);
                                }
                                break;
                            case (PageAction.CollectSpecific):
                            case (PageAction.LienSpecific):
                                //process only one account
                                int iCurrentAccountKey = Converter.CastToInt(GetSessionValue(GetStateValue(m_STATE_CurrentAccountKey)));
                                ArrayList alLineItemKeys = null;
                                decimal dcTotalAmount = NullDefault.DecimalDefault;
                                // The selected grid rows supply both the line item keys and the
                                // sum of their delinquent balances.
                                result += GetSelectedLineItemsFromGrid(out alLineItemKeys, out dcTotalAmount);
                                if (result.IsSuccess)
                                {
                                    if (alLineItemKeys.Count > 0)
                                    {
                                        // This reads the same first-group minimum that was loaded
                                        // during scheme validation.
                                        dcEntryAmount = delSetup.DelinquencyGroups[0].MinimumEntryAmount;
                                        // The comparison is strict. A selection totalling 50.00
                                        // against a minimum of 50.00 is refused with the
                                        // LessCollsOrLienEntryAmount message, while 50.01 is
                                        // processed.
                                        if (dcTotalAmount > dcEntryAmount)
                                        {
                                            // Because explicit keys are passed, the lookup and its
                                            // minimum amount check inside
                                            // ProcessCollectLienAccounts do not run. The Warn
                                            // flags are passed as false.
                                            result += ProcessCollectLienAccounts(iCurrentAccountKey, sScheme, sStatus, NullDefault.DecimalDefault, alLineItemKeys, paAction, false, false, out bSkippedThisAccount);
                                            if (!result.IsSuccess)
                                            {
                                                break;
                                            }
                                            // On success the processed account is removed from the
                                            // lists and the next one is shown, or the popup closes
                                            // when none remain.
                                            result += ManageAccountsAfterSpecificCollectionOrLienOrRemoval("ENTRY", paAction);//mode=Entry means the intended action was success.
                                        }
                                        else
                                        {
                                            string sMsgID = NullDefault.StringDefault;
                                            result += ServerApplication.Strings.LoadLocalString(ref sMsgID, this, "LessCollsOrLienEntryAmount");
                                            // If the threshold text could not be loaded, the case
                                            // ends without showing any message.
                                            if (sMsgID.Length <= 0)
                                            {
                                                break;
                                            }
                                            // Both amounts are formatted as currency. For example,
                                            // a total of 20 and a minimum of 25 show as the
                                            // formatted 20 and 25 values in the text.
                                            sMsgID = string.Format(sMsgID, dcTotalAmount.ToString("C"), dcEntryAmount.ToString("C"));
                                            result += DisplayMessage(sMsgID);
                                        }
                                    }
                                    else
                                    {
                                        result += DisplayMessage("NOLINEITEMSELECTED");
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        result += DisplayMessage("INVALIDSCHEME");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Sets the skip flag for an account that is on budget billing. Accounts that fail to load,
        /// have a key of 1 or less, or are not on budget billing are left alone. The flag is only
        /// ever set to true here, so the caller must reset it before each account.
        /// </summary>
        private Result ValidateBBPendingStateSetup(int accountKey, bool excludeWarnAccounts, PageAction pAction, ref bool bSkippedThisAccount)
        {
            Result result = Result.Success;
            IAccount account = ServerApplication.NewComponent<IAccount>();
            account.AccountKey = accountKey;
            result += account.LoadByKey();
            if (result.IsSuccess && account.AccountKey > 1 && account.OnBudgetBilling)
            {
                ILineItemPendingStates lineItemPendingStates = ServerApplication.NewComponent<ILineItemPendingStates>();
                // Collect looks up the budget billing action for the Warn pending status. Any
                // other action, which in this flow means Lien, looks it up for Stop.
                LineItemPendingStatus liStatus = pAction == PageAction.Collect ? LineItemPendingStatus.Warn : LineItemPendingStatus.Stop;
                LineItemPendingStateAction lineItemStateAction = default(LineItemPendingStateAction);
                result += lineItemPendingStates.GetBudgetBillingPendingStateAction(liStatus, ref lineItemStateAction);
                if (result.IsSuccess)
                {
                    // A Hold action always skips the account. When Warn skipping is requested, a
                    // Warn action also skips it.
                    if ( (excludeWarnAccounts && lineItemStateAction == LineItemPendingStateAction.Warn) 
                        || lineItemStateAction == LineItemPendingStateAction.Hold
                        )
                    {
                            bSkippedThisAccount = true;
                    }
                }
            }
            return result;
        }

		/// <summary>
		/// Callback of the completion message box. It copies the skipped account keys into an
		/// object array and closes the modal, passing them back to the parent.
		/// </summary>
		public Result OnConfirmSuccess(params object[] args)
		{
            object[] result = new object[SkippedAccounts.Count];
            for (int i = 0; i < SkippedAccounts.Count; i++) {
                result[i] = SkippedAccounts[i];
            }
            return base.CloseModalView(result);
		}

        /// <summary>
        /// Builds the confirmation key from the action name. For example, PageAction.LienSpecific
        /// gives "RemoveLienSpecific", which DisplayMessage turns into a Yes/No box wired to the
        /// matching OnConfirmRemove handler.
        /// </summary>
        public Result OnClickRemoveAccountsFromCollectOrLien()
        {
            Result result = Result.Success;
            PageAction paAction = (PageAction)GetStateValue(m_STATE_Action);
            result += DisplayMessage("Remove" + Enum.GetName(typeof(PageAction), paAction));
            return result;

        }

        public Result OnClickShowNextAccount()
        {
            Result result = Result.Success;
            ArrayList arAccountKeys = (ArrayList)GetStateValue(m_STATE_AccountKeys);
            ArrayList arAccountNumbers = (ArrayList)GetStateValue(m_STATE_AccountNumbers);
            // Previous and Next both locate the current account by its key in the key list, so
            // duplicate keys in the list would always resolve to the first occurrence.
            int iCurrentAccountKey = Converter.CastToInt(GetSessionValue(GetStateValue(m_STATE_CurrentAccountKey)));
            // IndexOf returns -1 when the current key is not in the list. The increment then
            // yields index 0. On the last account the index stays there.
            int currentAccountIndex = arAccountKeys.IndexOf(iCurrentAccountKey);
            currentAccountIndex = Math.Min(currentAccountIndex + 1, arAccountKeys.Count - 1);
            result += ManageAccountNavigation(arAccountKeys, arAccountNumbers, currentAccountIndex);
            return result;
        }

        public Result OnClickShowPreviousAccount()
        {
            Result result = Result.Success;
            ArrayList arAccountKeys = (ArrayList)GetStateValue(m_STATE_AccountKeys);
            ArrayList arAccountNumbers = (ArrayList)GetStateValue(m_STATE_AccountNumbers);
            int iCurrentAccountKey = Converter.CastToInt(GetSessionValue(GetStateValue(m_STATE_CurrentAccountKey)));
            // On the first account the index stays at 0.
            int currentAccountIndex = arAccountKeys.IndexOf(iCurrentAccountKey);
            currentAccountIndex = Math.Max(currentAccountIndex - 1, 0);
            result += ManageAccountNavigation(arAccountKeys, arAccountNumbers, currentAccountIndex);
            return result;
        }

        /// <summary>
        /// Opens a generic code search for the status field. Collect modes search collections
        /// status codes and Lien modes search lien filing status codes. Both searches return to the
        /// same callback.
        /// </summary>
        public Result OnClickShowCollectionStatusPopup()
        {
            Result result = Result.Success;
            PageAction paAction = (PageAction)GetStateValue(m_STATE_Action);
            if (paAction == PageAction.Collect || paAction == PageAction.CollectSpecific)
            {
                result += OpenGenericSearchWindow(new EventDelegate(OnCollectionStatusPopupClosed), true, true, "Welririx.Billing.CollectionsStatus", "CollectionsStatus.Code");
            }
            else if (paAction == PageAction.Lien || paAction == PageAction.LienSpecific)
            {
                result += OpenGenericSearchWindow(new EventDelegate(OnCollectionStatusPopupClosed), true, true, "Welririx.Property.LienFilingStatus", "LienFilingStatus.Code");
            }
            return result;
        }

        public Result OnCollectionStatusPopupClosed(params object[] objParam)
        {
            Result result = Result.Success;
            // Nothing changes when no row was chosen. Otherwise the first cell of the first
            // selected row is written into the status box.
            if (objParam != null && objParam.Length > 0)
            {
                GridState gs = objParam[0] as GridState;
                if (gs.SelectedRows.Count > 0)
                {
                    result += SetControlValueContaining("ebStatus", gs.SelectedRows[0].Cells[0].Value);
                }
            }
            return result;
        }

        /// <summary>
        /// The four confirmation callbacks act only when the first response is exactly "Yes". The
        /// comparison is case-sensitive, so "No", "yes" or an empty response leave the accounts
        /// unchanged.
        /// </summary>
        public Result OnConfirmRemoveAllCollections(params object[] p_objResponse)
        {
            Result result = Result.Success;
            if (p_objResponse.Length > 0)
            {
                if (Converter.CastToString(p_objResponse[0]).Equals("Yes"))
                {
                    // Each confirmation callback passes its own fixed action to RemoveAccounts, so
                    // the action does not need to be read from state here.
                    result += RemoveAccounts(PageAction.Collect);
                }
            }
            return result;
        }

        public Result OnConfirmRemoveSpecificCollections(params object[] p_objResponse)
        {
            Result result = Result.Success;
            if (p_objResponse.Length > 0)
            {
                if (Converter.CastToString(p_objResponse[0]).Equals("Yes"))
                {
                    result += RemoveAccounts(PageAction.CollectSpecific);
                }
            }
            return result;
        }

        public Result OnConfirmRemoveAllLien(params object[] p_objResponse)
        {
            Result result = Result.Success;
            if (p_objResponse.Length > 0)
            {
                if (Converter.CastToString(p_objResponse[0]).Equals("Yes"))
                {
                    result += RemoveAccounts(PageAction.Lien);
                }
            }
            return result;
        }

        public Result OnConfirmRemoveSpecificLien(params object[] p_objResponse)
        {
            Result result = Result.Success;
            if (p_objResponse.Length > 0)
            {
                if (Converter.CastToString(p_objResponse[0]).Equals("Yes"))
                {
                    result += RemoveAccounts(PageAction.LienSpecific);
                }
            }
            return result;
        }

        /// <summary>
        /// Validating whether scheme has milestone enties
        /// </summary>
        /// <param name="p_sSchemeCode"></param>
        /// <param name="p_iGroupKey"></param>
        /// <returns></returns>
        private Result ValidateScheme(string p_sSchemeCode, int p_iGroupKey, out bool p_bIsSchemeHasMilestone)
        {
            // Loads the scheme by group key and code. The out flag becomes true only when the
            // scheme is found and has at least one milestone. A missing scheme, a failed load or a
            // missing component adds an error, and the flag is assigned false on every one of
            // those paths.
            Result result = Result.Success;
            bool bSchemeHasMilestone = NullDefault.BoolDefault;
            IDelinquencyScheme scheme = NewComponent("Welririx.Billing.DelinquencyScheme", this.CurrentUser) as IDelinquencyScheme;
            if (scheme != null)
            {
                // The lookup needs both parts of the identity: the delinquency group key from the
                // setup and the entered scheme code.
                scheme.Group.GroupKey = p_iGroupKey;
                scheme.Code = p_sSchemeCode;
                result += scheme.LoadByID();
                if (result.IsSuccess)
                {
                    if (!result.IsNoDataFound)
                    {
                        if (scheme.DelinquencyMilestones.Count > 0)
                        {
                            bSchemeHasMilestone = true;
                        }
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.NOTFOUNDData, ResultSeverity.Error, "No CollectionsScheme record found in ValidateScheme(). " + result.Description);
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Failed to load Collections or Lien Scheme record in ValidateScheme(). " + result.Description);
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Failed to Instantiate DelinquencyScheme object in ValidateScheme(). ");
            }
            p_bIsSchemeHasMilestone = bSchemeHasMilestone;
            return result;
        }

        /// <summary>
        /// Turns a state value into text, giving the default string for null. Callers then convert
        /// that text to an int account key.
        /// </summary>
        private string GetSessionValue(object p_Value)
        {
            string rtnValue = NullDefault.StringDefault;
            if (p_Value != null)
            {
                rtnValue = Converter.CastToString(p_Value);
            }
            return rtnValue;
        }

        /// <summary>
        /// Queues a page command that sets a button's disabled state, where true disables it. The
        /// command is added to the page, not applied to a control object.
        /// </summary>
        private Result EnableDisableNavigationButton(string strBtnName, bool bDisable)
        {
            Result result = Result.Success;
            result += this.Page.AddCommand(new CmdSetInternalButtonDisabled(strBtnName, bDisable));
            return result;
        }

        /// <summary>
        /// Shows a message by resource key. The pending custom text is taken and cleared first, so
        /// it is used once. If no string table exists, the key itself is shown as the text.
        /// </summary>
        private Result DisplayMessage(string p_sMsgID)
        {
            Result r = Result.Success;
            string sCustomMsg = m_sCustomMsg;
            m_sCustomMsg = NullDefault.StringDefault;
            string sMsg = p_sMsgID;
            if (ServerApplication.Strings != null)
            {
                r += ServerApplication.Strings.LoadLocalString(ref sMsg, this, p_sMsgID);
            }
            if (r.IsSuccess)
            {
                // The "{0}" placeholder is filled with the custom text, or with the empty default
                // when none is pending.
                sMsg = sMsg.Replace("{0}", sCustomMsg);
                // The four removal keys open Yes/No boxes with No as the default button, each with
                // its own confirm callback. Every other key opens a plain error box with no
                // callback.
                if (p_sMsgID.Equals("RemoveCollect"))
                {
                    r += OpenMessageBox(sMsg, MessageBoxType.YesNo, new EventDelegate(OnConfirmRemoveAllCollections), MessageBoxButton.No);
                }
                else if (p_sMsgID.Equals("RemoveCollectSpecific"))
                {
                    r += OpenMessageBox(sMsg, MessageBoxType.YesNo, new EventDelegate(OnConfirmRemoveSpecificCollections), MessageBoxButton.No);
                }
                else if (p_sMsgID.Equals("RemoveLien"))
                {
                    r += OpenMessageBox(sMsg, MessageBoxType.YesNo, new EventDelegate(OnConfirmRemoveAllLien), MessageBoxButton.No);
                }
                else if (p_sMsgID.Equals("RemoveLienSpecific"))
                {
                    r += OpenMessageBox(sMsg, MessageBoxType.YesNo, new EventDelegate(OnConfirmRemoveSpecificLien), MessageBoxButton.No);
                }
                else
                {
                    r += OpenMessageBox(sMsg, MessageBoxType.Error);
                }
            }
            else
            {
                r += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Unable to read resource file in DisplayMessage.");
            }
            return r;
        }

        /// <summary>
        /// Removes accounts from collections or lien eligibility after the user confirms.
        /// </summary>
        private Result RemoveAccounts(PageAction p_enAction)
        {
            Result result = Result.Success;
            ArrayList arAccountKeys = null;
            int iCurrentAccountKey = NullDefault.IntDefault;
            switch (p_enAction)
            {
                case PageAction.Collect:
                case PageAction.Lien:
                    // In the all-accounts modes every stored account is cleared. The loop does not
                    // stop on a failure, and the modal is closed afterwards whatever the results
                    // were.
                    arAccountKeys = (ArrayList)GetStateValue(m_STATE_AccountKeys);
                    for (int iAccountKeyIndex = 0; iAccountKeyIndex < arAccountKeys.Count; iAccountKeyIndex++)
                    {
                        int iAccountKey = Converter.CastToInt(arAccountKeys[iAccountKeyIndex]);
                        result += RemoveAccountFromCollectionLien(iAccountKey, p_enAction);
                    }
                    result += CloseModalView();
                    break;
                case PageAction.CollectSpecific:
                case PageAction.LienSpecific:
                    // In the Specific modes only the shown account is cleared. Navigation then
                    // moves on in "Remove" mode, which closes the popup without a completion
                    // message when the list becomes empty.
                    iCurrentAccountKey = Converter.CastToInt(GetSessionValue(GetStateValue(m_STATE_CurrentAccountKey)));
                    result += RemoveAccountFromCollectionLien(iCurrentAccountKey, p_enAction);
                    if (result.IsSuccess)
                    {
                        result += ManageAccountsAfterSpecificCollectionOrLienOrRemoval("Remove", p_enAction);
                    }
                    break;
                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Remove the account from Collection or Lien subset.
        /// </summary>
        /// <param name="p_iAccountKey"></param>
        /// <returns></returns>
        private Result RemoveAccountFromCollectionLien(int p_iAccountKey, PageAction p_enAction)
        {
            Result result = Result.Success;
            // Loads the account and turns off one eligibility flag. Both Collect actions clear
            // IsCollectionsEligible, and every other action clears IsLienEligible; the account is
            // then saved.
            IAccount account = NewComponent(m_ACCOUNT_Moniker, CurrentUser) as IAccount;
            if (account != null)
            {
                account.AccountKey = p_iAccountKey;
                result += account.LoadByKey();
                if (result.IsSuccess)
                {
                    if (p_enAction == PageAction.Collect || p_enAction == PageAction.CollectSpecific)
                    {
                        account.IsCollectionsEligible = false;
                    }
                    else
                    {
                        account.IsLienEligible = false;
                    }
                    result += account.Update();
                }
                else
                {
                    // A load failure shows a message naming the account key instead of adding an
                    // error code.
                    result += OpenMessageBox("Cannot load account having AccountKey " + p_iAccountKey.ToString() + ".");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "NULL Account object in RemoveAccountFromCollection().");
            }
            return result;
        }
        /// <summary>
        /// Builds a table of the account's unpaid line items, with column names matching the line
        /// item grid, and the list of their keys. For Collect and Lien, an account whose total
        /// entry amount is below the minimum gets an empty key list, which makes its caller mark it
        /// as skipped.
        /// </summary>
        private Result GetLineItemsOfUnpaidBillsOfDelinquentAccount(int accountKey, decimal collectionsSchemeEntryAmount, bool skippedAccountFlaggedAsWarn, bool skippedLineItemsFlaggedAsWarn, out DataTable lineItemsCollection, out ArrayList lineItemKeys)
        {
            Result result = Result.Success;
            bool bSkipBBItem = NullDefault.BoolDefault;
            ArrayList alLineItemKeys = new ArrayList();
            DataTable dtLineItemsCollection = new DataTable();
            // These column names must match the grid's column IDs, because
            // GetSelectedLineItemsFromGrid reads gcLineItemKey and gcDelinquentBalance back from
            // the selected rows.
            dtLineItemsCollection.Columns.Add(new DataColumn("gcLineItemKey", typeof(Int64)));
            dtLineItemsCollection.Columns.Add(new DataColumn("gcBillType", typeof(string)));
            dtLineItemsCollection.Columns.Add(new DataColumn("gcBillNumber", typeof(string)));
            dtLineItemsCollection.Columns.Add(new DataColumn("gcBillDate", typeof(DateTime)));
            dtLineItemsCollection.Columns.Add(new DataColumn("gcLineItemType", typeof(string)));
            dtLineItemsCollection.Columns.Add(new DataColumn("gcLineItemNumber", typeof(string)));
            dtLineItemsCollection.Columns.Add(new DataColumn("gcDelinquentBalance", typeof(decimal)));
            dtLineItemsCollection.Columns.Add(new DataColumn("gcAction", typeof(string)));

            //get the bill collection
            IBillCollection bcBills = ServerApplication.NewComponent<IBillCollection>();
            if (result.IsSuccess && bcBills != null   )
            {
                PageAction paAction = (PageAction)GetStateValue(m_STATE_Action);
                // The bill collection fills the table and key list directly through ref
                // parameters. bSkipBBItem reports whether budget billing already excluded the
                // items.
                bcBills.GetUnPaidBillsForCollections(ref bSkipBBItem, accountKey, skippedAccountFlaggedAsWarn, skippedLineItemsFlaggedAsWarn, ref dtLineItemsCollection, ref alLineItemKeys, paAction.ToString());
                if ((paAction == PageAction.Collect || paAction == PageAction.Lien) && !bSkipBBItem)
                {
                    // Example: with a minimum of 25.00 and a collection total of 20.00, the keys
                    // are cleared. The Specific actions skip this check, because the user picks
                    // the items there.
                    if (bcBills.TotalCollectionOrLienEntryAmount < collectionsSchemeEntryAmount)
                    {
                        alLineItemKeys.Clear();
                        bSkipBBItem = true;
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Bill Collection is NULL in GetLineItemsOfUnpaidBillsOfDelinquentAccount().");
            }
            lineItemKeys = alLineItemKeys;
            lineItemsCollection = dtLineItemsCollection;
            return result;
        }

        /// <summary>
        /// Collects the key of every selected grid row and adds up their delinquent balances. For
        /// example, selected balances of 12.50 and 7.50 give a total of 20.00. If the grid state
        /// cannot be read, the method returns an empty list and a zero total.
        /// </summary>
        private Result GetSelectedLineItemsFromGrid(out ArrayList p_alLineItemsSelected, out decimal p_dcTotalSelectedLineItemAmount)
        {
            Result result = Result.Success;
            ArrayList alLineItemKeys = new ArrayList();
            decimal dcTotalLineItemAmount = NullDefault.DecimalDefault;
            GridState gsGrid = null;
            result += GetGridState(m_LINEITEMS_GridID, out gsGrid);
            if (result.IsSuccess)
            {
                foreach (GridState.GridRow gr in gsGrid.SelectedRows)
                {
                    alLineItemKeys.Add(gr.Cells["gcLineItemKey"].Value);
                    // The balance cell is cast directly to decimal, which relies on the
                    // gcDelinquentBalance column being typed as decimal when the table is built.
                    dcTotalLineItemAmount = dcTotalLineItemAmount + (decimal)gr.Cells["gcDelinquentBalance"].Value;
                }
            }
            p_alLineItemsSelected = alLineItemKeys;
            p_dcTotalSelectedLineItemAmount = dcTotalLineItemAmount;
            return result;
        }

        /// <summary>
        /// Fills the line item grid for one account. The action in state decides the amount column
        /// header.
        /// </summary>
        private Result LoadGridWithLineItems(int p_iAccountKey)
        {
            Result result = Result.Success;
            //local variables
            DataTable dtLineItemsCollection;
            ArrayList alLineItemKeys;
            // A zero minimum amount and false Warn flags are passed. The minimum check only
            // applies to Collect and Lien, so in the Specific modes every unpaid item is listed.
            result += GetLineItemsOfUnpaidBillsOfDelinquentAccount(p_iAccountKey, NullDefault.IntDefault, false, false, out dtLineItemsCollection, out alLineItemKeys);

            //populate grid with this data
            Grid grdLineItems = (Grid)FindControl(m_LINEITEMS_GridID);
            if (grdLineItems != null)
            {
                GridColumnCollection gColumns = grdLineItems.Columns;
                GridColumn column = gColumns["gcDelinquentBalance"];

                PageAction p = (PageAction)GetStateValue(m_STATE_Action);
                // Only CollectSpecific is labelled as a collections amount; every other action
                // gets the lien label.
                if (p == PageAction.CollectSpecific)
                {
                    column.DisplayName = "Collections Amount";
                }
                else
                {
                    column.DisplayName = "Lien Amount";
                }
                grdLineItems.AddData(dtLineItemsCollection);
            }
            else
            {
                // When the grid control is not found on the page, the data is added to its grid
                // state instead.
                GridState gsLineItemsGrid;
                result += GetGridState(m_LINEITEMS_GridID, out gsLineItemsGrid);
                if (result.IsSuccess)
                {
                    gsLineItemsGrid.AddData(dtLineItemsCollection);
                }
            }
            return result;
        }

        /// <summary>
        /// Fetches a grid's state from its control value. When the value is null, a NOTFOUNDControl
        /// error is added and the out parameter stays null.
        /// </summary>
        private Result GetGridState(string p_sGridId, out GridState p_gsGridState)
        {
            Result result = Result.Success;
            GridState gsGridState = null;
            object ogsGridState = GetControlValueContaining(p_sGridId);
            if (ogsGridState != null)
            {
                gsGridState = ogsGridState as GridState;
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, "Control " + p_sGridId + " NOT FOUND in GetGridState.");
            }
            p_gsGridState = gsGridState;
            return result;
        }

        private Result ManageAccountNavigation(ArrayList arAccountKeys, ArrayList arAccountNumbers, int iAccountIndex)
        {
            Result result = Result.Success;
            // The index must be within 0..Count-1 of both lists; Previous is disabled on the first
            // account and Next on the last, and the handlers stop at either end.
            int iAccountKey = Converter.CastToInt(arAccountKeys[iAccountIndex]);
            // The account number box, the stored current key and the grid are all updated from the
            // same index, so the shown number, the key and the line items stay in step.
            result += SetControlValue("ebAccountNo", arAccountNumbers[iAccountIndex]);
            this.SaveStateValue(m_STATE_CurrentAccountKey, iAccountKey);
            result += LoadGridWithLineItems(iAccountKey);
            result += EnableDisableNavigationButton("btnPrev", iAccountIndex == 0);
            result += EnableDisableNavigationButton("btnNext", iAccountIndex == arAccountKeys.Count - 1);
            return result;
        }

        /// <summary>
        /// Method to manage control visibility and data.
        /// </summary>
        /// <param name="p_sMode">The mode the control visibiltiy is based off Process/Remove.</param>
        private Result ManageAccountsAfterSpecificCollectionOrLienOrRemoval(string p_sMode, PageAction p_enAction)
        {
            Result result = Result.Success;

            ArrayList arAccountNumbers = (ArrayList)GetStateValue(m_STATE_AccountNumbers);
            ArrayList arAccountKeys = (ArrayList)GetStateValue(m_STATE_AccountKeys);
            int iCurrentAccountKey = Converter.CastToInt(GetSessionValue(GetStateValue(m_STATE_CurrentAccountKey)));
            int currentAccountIndex = arAccountKeys.IndexOf(iCurrentAccountKey);
            // The same index is removed from both parallel lists.
            arAccountKeys.RemoveAt(currentAccountIndex);
            arAccountNumbers.RemoveAt(currentAccountIndex);

            // When the removed account was the last one, the view steps back one position. For
            // example, keys [10, 20, 30] with 30 removed leave index 2, which equals the new count
            // of 2, so index 1 (20) is shown. Removing 20 instead keeps index 1, which now shows
            // 30.
            if (currentAccountIndex == arAccountKeys.Count)
            {
                currentAccountIndex--;
            }

            if (arAccountKeys.Count > 0)
            {
                result += ManageAccountNavigation(arAccountKeys, arAccountNumbers, currentAccountIndex);
            }
            else
            {
                if (p_sMode.ToUpper().Equals("ENTRY"))
                {
                    if (p_enAction == PageAction.Collect || p_enAction == PageAction.CollectSpecific)
                    {
                        result += DisplayMessage("LeftNoCollect");
                    }
                    else if (p_enAction == PageAction.Lien || p_enAction == PageAction.LienSpecific)
                    {
                        result += DisplayMessage("LeftNoLien");
                    }
                }
                result += CloseModalView();
            }
            return result;
        }

        /// <summary>
        /// This method will call the 'InitiateCollectionsForAccount' method of account delinquency with the required
        /// parameters needed to perform the collections process. 
        /// The collections process will be the CollectFromAll type.
        /// </summary>
        /// <param name="accountKey">The Account Key of the account being sent for collections processing.</param>
        /// <param name="schemeCode">The Collections Scheme Code to be applied during processing.</param>
        /// <param name="status">The Status of the delinquent bills being processed. (Within Account Detail this is the CollectionsFilingState)</param>
        /// <returns>Result.Success</returns>
        private Result ProcessCollectLienAccounts(int accountKey, string schemeCode, string status, decimal entryAmount, ArrayList lineItemKeys, PageAction action, bool skippedAccountFlaggedAsWarn, bool skippedLineItemsFlaggedAsWarn, out bool bSkippedThisAccount)
        {
            // The skip flag is cleared first and set only when no line items qualify.
            Result result = Result.Success;
            bSkippedThisAccount = NullDefault.BoolDefault;
            // Bulk runs pass null keys, so the account's unpaid items are looked up here, filtered
            // by the minimum entry amount and the Warn options. Specific runs pass the selected
            // keys, which are used as they are.
            if (lineItemKeys == null)
            {
                DataTable dtLineItemData;
                result += GetLineItemsOfUnpaidBillsOfDelinquentAccount(accountKey, entryAmount, skippedAccountFlaggedAsWarn, skippedLineItemsFlaggedAsWarn, out dtLineItemData, out lineItemKeys);
            }
            if (lineItemKeys.Count > 0)
            {
                IAccountDelinquency accountDelinquency = ServerApplication.NewComponent<IAccountDelinquency>(this.CurrentUser);
                //isLien is defined based on whether in the chain of Action
                bool isLien = !(action == PageAction.Collect || action == PageAction.CollectSpecific);
                result += accountDelinquency.InitiateCollectionsForAccount(accountKey, schemeCode, lineItemKeys, CollectionsProcessType.CollectFromAll, status, isLien);
                if (!result.IsSuccess)
                {
                    // A failed initiation adds an error naming the action and the account key,
                    // which the bulk loop uses to stop.
                    result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, action.ToString() + " process failed for Account Key " + accountKey.ToString() + " in ProcessCollectLienAccounts(). " + result.Description);
                }
            }
            else
            {
                bSkippedThisAccount = true;
            }
            return result;
        }
        #endregion SELF FUNCTIONS
    }
}
