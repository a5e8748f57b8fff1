/*
 * Applet behind a collections to-do list grid of accounts eligible for collections, built on
 * CollectionsBaseApplet. InitializeToDoListGrid saves the caller's grid ID in state, rebuilds the
 * grid's columns and refreshes it. The menu commands it publishes route to handlers that read the
 * selected rows from the grid state. Collecting opens the collect-subset child applet with the
 * selected account keys and numbers, and that applet's close callback refreshes the grid and
 * reselects any keys passed back. Removing asks for a Yes/No confirmation and then clears each
 * account's collections-eligible flag. Overrides load eligible accounts and line items and rate a
 * row's pending states.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Web.UI.WebControls;

using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Paging;



using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Results;
using Welririx.UI.Web.Utility;
using Welririx.UI.Web.UserInterface;

using Welririx.Core.Logging;



namespace Welririx.Billing
{
	/// <summary>
	/// Summary description for CollectionsToDoListApplet.
	/// </summary>
    public class CollectionsToDoListApplet : CollectionsBaseApplet
    {




        #region Public Constant
        /// <summary>
        /// an enumerator of result codes for this applet.
        /// </summary>
        public struct ResultCodesApplet
        { 						
            /// <summary>
            /// Use when control is NOT FOUND.
            /// </summary>
            public const long NOTFOUNDControl		            = 1;			
			
            /// <summary>
            /// Use when process FAILED.
            /// </summary>
            public const long FAILEDOperation		            = 2;						
			
            /// <summary>
            /// Use when load a component FAILED.
            /// </summary>
            public const long FAILEDLoad		                = 3;

            /// <summary>
            /// Use when process encountered System Exceptions.
            /// </summary>
            public const long SystemExceptions		            = 4;			
			
            /// <summary>
            /// Use when control NOT FIND any data.
            /// </summary>
            public const long NOTFOUNDData		                = 5;
			
            /// <summary>
            /// Use when component object is found to be null
            /// </summary>
            public static long NULLComponent;
        }
        #endregion


        #region Private Constants		
        private const string m_AccountMoniker           = "Welririx.Billing.Account";
        private const string m_ACCOUNTSMoniker          = "Welririx.Billing.AccountCollection";
        private const string m_ACCOUNTMoniker           = "Welririx.Billing.Account";
        private const string m_LIPSSetupMoniker         = "Welririx.Billing.LineItemPendingStatesSetupCollection";
        /// <summary>
        /// Child applet opened for both Collect and Collect Specific. The page action passed with
        /// it tells the two apart.
        /// </summary>
        private const string m_COLLECT_SUBSET_APPLETMoniker = "Welririx.Billing.CollectSubsetApplet";

        /// <summary>
        /// State key holding a grid ID. InitializeToDoListGrid stores the caller's ID before
        /// renaming the grid, and the budget-billing warning path stores the ID of the grid acted
        /// on. The confirm and close callbacks read it, since they receive no grid ID.
        /// </summary>
        private const string m_STATE_GridId             = "GridId";

        #endregion

        #region Public Properties

        /// <summary>
        /// These overrides give the base applet the names it uses for a row's amount, account key,
        /// route and cycle.
        /// </summary>
        protected override string TransactionAmount
        {
            get
            {
                return "COLLECTIONTranAmt";
            }
        }

        protected override string AccountKey
        {
            get
            {
                return "COLLECTIONACCOUNTKEY";
            }
        }

        protected override string Route
        {
            get
            {
                return "COLLECTIONROUTE";
            }
        }

        protected override string Cycle
        {
            get
            {
                return "COLLECTIONCycle";
            }
        }
        #endregion

        #region Methods in Super Class

        protected override void CleanUpStateSettings()
        {
            // Base cleanup runs first, then this applet's saved grid ID is cleared.
            base.CleanUpStateSettings();
            this.ClearStateValue(m_STATE_GridId);
        }
        #endregion

        /// <summary>
        /// Nothing needs to be done in the init.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public Result InitView(object key)
        {
            // Performs no setup and always reports success; the grid is built by
            // InitializeToDoListGrid.
            Result  result = Result.Success;
            

            return result;

        }

        /// <summary>
        /// InitializeToDoListGrid
        /// </summary>
        /// <param name="p_grid"></param>
        /// <param name="p_user"></param>
        /// <param name="p_parameters"></param>
        /// <returns></returns>
        public override Result InitializeToDoListGrid(Welririx.UI.Web.Controls.Grid p_grid, IAccessUser p_user, StringDictionary p_parameters)
        {

            Result      result = Result.Success;

            // The incoming ID is saved before the grid is renamed below, so later lookups by the
            // saved ID use the caller's original ID.
            this.SaveStateValue(m_STATE_GridId,p_grid.ID);

            Grid grid = p_grid;
            grid.ID = "grdCollectionsEligibleAccounts";


            // Existing columns are cleared so that initialising again rebuilds the column set
            // instead of appending duplicates.
            grid.Columns.Clear();
            grid.MultiSelect = true;
            grid.CanSort = true;
            // The key column is what SelectRowByKey matches in OnCloseCollectPopup.
            grid.KeyColumn="COLLECTIONAccountKey";
            // Caps how many rows may be selected at once.
            grid.MaxSelectCount = GetEligibleAccountForSelection();

            GridColumn column;

            //Account key - Hidden Column
            column = new GridColumn("COLLECTIONAccountKey","Account Key");				
            column.DataType = Welririx.UI.Web.Controls.DataType.Integer;
            column.Format = Welririx.UI.Web.Controls.EditBox.TextFormats.None;
            // The key stays hidden but is still read from each selected row by the collect,
            // confirm and remove code.
            column.HideAlways=true;
            column.ToolTip = "Account Key";
            grid.Columns.Add(column);
            

            //Account Number.
            column = new GridColumn("COLLECTIONAccountNumber","Account #");				
            column.DataType = Welririx.UI.Web.Controls.DataType.String;			
            column.Width = Unit.Pixel(175);
            column.Format = Welririx.UI.Web.Controls.EditBox.TextFormats.NoCommas;
            column.ToolTip = "Customer Account";
            // Clicking an account number zooms into the account information viewer applet, passing
            // the value of the hidden key column.
            column.ZoomAccessID = 36321;
            column.ZoomColumn = "COLLECTIONAccountKey";
            column.Zoom= "Welririx.Billing.AccountInformationViewerApplet";
            column.SortProviderAs = "COLLECTIONACCOUNTNUMBER"; 
            grid.Columns.Add(column);


            //Account balance as transaction amount
            column = new GridColumn("COLLECTIONTRANAMT","Collections Eligible Balance");
            column.DataType = Welririx.UI.Web.Controls.DataType.Decimal;
            column.Format = Welririx.UI.Web.Controls.EditBox.TextFormats.Decimal;            
            column.DecimalPlaces=2;
            column.ToolTip = "Collection Eligible Balance";
			// Sorting by balance is done on the server, not in the browser.
			column.SortMethod = GridColumnSortMethod.Server;
            grid.Columns.Add(column);

            // Route and Cycle columns are added only when CanShowRoutesAndCycles is true, so their
            // presence varies with that setting.
            if (this.CanShowRoutesAndCycles)
            {
                //Route
                column = new Welririx.UI.Web.Controls.GridColumn("COLLECTIONRoute", "Route");
                column.DataType = Welririx.UI.Web.Controls.DataType.String;
                column.Format = Welririx.UI.Web.Controls.EditBox.TextFormats.NoCommas;
                column.Width = Unit.Pixel(70);
				column.HideAlways = false;
                column.ToolTip = "Route";
                column.SortMethod = GridColumnSortMethod.Server;
                grid.Columns.Add(column);


                //Cycle
                column = new Welririx.UI.Web.Controls.GridColumn("COLLECTIONCycle", "Cycle");
                column.DataType = Welririx.UI.Web.Controls.DataType.String;
                column.Format = Welririx.UI.Web.Controls.EditBox.TextFormats.NoCommas;
                column.Width = Unit.Pixel(70);
				column.HideAlways = false ;
                column.ToolTip = "Cycle";
                column.SortMethod = GridColumnSortMethod.Server;
                grid.Columns.Add(column);
            }
            
            //Premise Address s
            column = new GridColumn("COLLECTIONAddress","Service Address");				
            column.DataType = Welririx.UI.Web.Controls.DataType.String;			
            column.Width = Unit.Pixel(200);
			column.Format = Welririx.UI.Web.Controls.EditBox.TextFormats.NoCommas;
			column.HideAlways = false;
			column.ToolTip = "Service Address";
            column.SortProviderAs = "COLLECTIONAddress";
            grid.Columns.Add(column);
            

            // Fills the newly built grid. Any failure is merged into the returned result.
            result = result + RefreshGrid( grid);

            return result;
        }

        #region Event
        public override Result OnValidate()
        {
            Result result = Result.Success;

            return result;
        }

        public override Result PopulateToDoListActionCommands(MenuCommandCollection p_commands)
        {
            Result result = Result.Success;

            // The second argument names the handler method the command invokes, so renaming one of
            // those methods breaks its menu entry.
            p_commands.Add(new MenuCommand("Collect", "OnClickCollectAccounts"));
            p_commands.Add(new MenuCommand("Collect Specific", "OnClickCollectSpecificAccounts"));
            p_commands.Add(new MenuCommand("Remove", "OnClickRemoveAccounts"));
            return result;
        }

        public override Result UpdateToDoListGrid(string p_gridId, GridState p_gsState, IAccessUser p_user, StringDictionary p_parameters)
        {
            Result result = Result.Success;
            // An update ignores the state, user and parameters passed in and simply reloads the
            // grid named by p_gridId.
            result = OnClickRefreshAccounts(p_gridId);
            return result;
        }

        /// <summary>
        /// OnClickRemoveAccounts
        /// </summary>
        /// <param name="sGridId"></param>
        /// <returns></returns>
        public Result OnClickRemoveAccounts(string sGridId)
        {
            Result result = Result.Success;

            // A null or empty grid ID gives a FAILEDOperation error, and no message is shown.
            if ((sGridId != null) && (sGridId.Length > 0))
            {
                GridState gridState;

                result = GetGridState(sGridId, out gridState);

                if (result.IsSuccess)
                {
                    if (gridState.SelectedRows.Count > 0)
                    {
                        // Nothing is removed here. The confirmation box calls OnConfirmRemove,
                        // which does the removal only on Yes.
                        result = result + DisplayMessage("RemoveSelectedCollections");
                    }
                    else
                    {
                        result = result + DisplayMessage("AccountNotSelected");
                    }
                }
            }
            else
            {
                result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "FAILED to retrieve GridId in OnClickRemoveAccounts().");
            }

            return result;
        }


        /// <summary>
        /// OnClickCollectAccounts
        /// </summary>
        /// <returns></returns>
        public Result OnClickCollectAccounts(string sGridId)
        {
            Result result = Result.Success;

            // Both collect commands share one path and differ only in the page action passed.
            result = result + CollectAccountsBasedOnAction(sGridId, PageAction.Collect);
            return result;

        }

        /// <summary>
        /// OnClickCollectSpecificAccounts
        /// </summary>
        /// <param name="sGridId"></param>
        /// <returns></returns>
        public Result OnClickCollectSpecificAccounts(string sGridId)
        {
            Result result = Result.Success;

            result = result + CollectAccountsBasedOnAction(sGridId, PageAction.CollectSpecific);
            return result;
        }

        #region OnCloseCollectPopup
        /// <summary>
        /// OnCloseCollectPopup
        /// </summary>
        /// <returns></returns>
        public Result OnCloseCollectPopup(params object[] p_objAccounts)
        {
            Result result = Result.Success;

            // Needs a grid ID already saved in state by InitializeToDoListGrid or the warning
            // path.
            string sGridId = this.GetStateValue(m_STATE_GridId).ToString();
            GridState gridState;

            result = GetGridState(sGridId, out gridState);

            if (result.IsSuccess)
            {
                result = result + RefreshGrid(gridState);

                if (result.IsSuccess)
                {
                    // Selections are cleared and then set again for each key passed back. For
                    // example, closing with 1234 and 5678 reselects those two rows by their key
                    // column. With no arguments, nothing stays selected.
                    gridState.ClearSelections();
                    // For collect specific, go back to the selected item
                    if (p_objAccounts != null && p_objAccounts.Length > 0)
                    {
                        for (int i = 0; i < p_objAccounts.Length; i++)
                        {
                            gridState.SelectRowByKey(Converter.CastToInt(p_objAccounts[i]), true);
                        }
                    }
                }
            }

            return result;

        }
        #endregion

        #region public Result OnClickRefreshAccounts()
        /// <summary>
        /// 1.  Load the eligible accounts for collections. 
        /// 2.  Populate the grid with the loaded eligible accounts.
        /// </summary>
        /// <returns></returns>
        public Result OnClickRefreshAccounts(string sGridId)
        {
            Result result = Result.Success;

            // A null or empty grid ID adds a FAILEDOperation error. Otherwise the grid state is
            // looked up and refreshed.
            if ((sGridId != null) && (sGridId.Length > 0))
            {
                GridState gridState;

                result = GetGridState(sGridId, out gridState);
                if (result.IsSuccess)
                {
                    result = result + RefreshGrid(gridState);
                }
            }
            else
            {
                result = result + new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "FAILED to retrieve GridId in OnClickRefreshAccounts().");
            }

            return result;
        }
        #endregion



        public Result OnConfirmRemove(params object[] p_objResponse)
        {
            Result result = Result.Success;

            // Only the exact, case-sensitive response "Yes" triggers removal. An empty response
            // array or any other answer does nothing.
            if (p_objResponse.Length > 0 && Converter.CastToString(p_objResponse[0]).Equals("Yes"))
            {
                result = result + RemoveAccounts();
            }

            return result;

        }


        #endregion

        #region Overrided Methods
        /// <summary>
        /// Gets the eligible accounts for collection based on the customer to do list search.
        /// </summary>
        /// <param name="accounts"></param>
        /// <returns></returns>
        protected override FreeFormPager GetEligibleAccounts(IAccountCollection accounts)
        {
            FreeFormPager results = null;

            // The load is asked for with the default int value and the current time. Its result
            // goes through Assert instead of being returned, because this method returns only the
            // pager.
            Result result = accounts.LoadCollectionEligibleAccounts(NullDefault.IntDefault, DateTime.Now, ref results);
            result.Assert();


            return results;
        }

        /// <summary>
        /// Load the line items for the batch of account keys provided.
        /// </summary>
        /// <param name="accounts"></param>
        /// <param name="batch"></param>
        /// <returns></returns>
        protected override DataTable GetLineItems(IAccountCollection accounts, ICollection batch)
        {
            DataTable results = null;

            // Each batch element is cast to int as the sequence is enumerated, so an element that
            // is not a boxed int fails the cast.
            Result result = accounts.LoadCollectionEligibleAccounts(batch.Cast<int>(),DateTime.Now, ref results);

            result.Assert();

            return results;
        }
        #endregion


        /// <summary>
        /// DisplayMessage
        /// </summary>
        /// <param name="msgID"></param>
        /// <returns></returns>
        private Result DisplayMessage(string p_sMsgID)
        {
            Result result = Result.Success;

            // The message ID doubles as the fallback text. When no string table is available, the
            // raw ID is shown.
            string message = p_sMsgID;

            if (Welririx.Core.ServerApplication.Strings != null)
            {
                result = Welririx.Core.ServerApplication.Strings.LoadLocalString(ref message, this, p_sMsgID, new string[] { });
            }

            if (result.IsSuccess)
            {
                // Only the remove prompt gets a Yes/No box wired to OnConfirmRemove with Yes as
                // the default button. Every other message gets a plain OK box.
                if (p_sMsgID.Equals("RemoveSelectedCollections"))
                {
                    result = result + this.OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.YesNo, OnConfirmRemove, CmdShowMessageBox.MessageBoxButton.Yes);
                }
                else
                {
                    result = result + this.OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.OK);
                }
            }
            else
            {
                result = result + new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Unable to read resource file in DisplayMessage.");
            }
            return result;
        }

        protected override bool IsBBPendingStateAllowed(ILineItemPendingStatesSetupCollection psSetup)
        {
            // Returns false if any budget-billing setup marks collections as DoNotAllow. An empty
            // setup collection returns true.
            return !psSetup.Cast<ILineItemPendingStatesSetup>().Any(x => x.PendingProcess == LineItemPendingStatus.BudgetBilling &&
                x.CollectionsAction == LineItemPendingStateAction.DoNotAllow);
        }

        /// <summary>
        /// GetMostRestrictedPendingStateAction
        /// </summary>
        /// <param name="p_drRow"></param>
        /// <param name="p_objLineItemPendingStatesSetups"></param>
        /// <param name="p_edAction"></param>
        /// <returns></returns>
        protected override Result GetMostRestrictedPendingStateAction(DataRow p_drRow, ILineItemPendingStatesSetupCollection p_objLineItemPendingStatesSetups,out LineItemPendingStateAction p_edAction)
        {
            // Keys greater than 1 count as present. An existing collections record forbids at
            // once. Every other check runs only until DoNotAllow is reached, and
            // GetCollectionsAction never lowers the action. Example: address lien key 57 with a
            // LegalHold setup of Warn, then dispute key 12 with a Dispute setup of DoNotAllow,
            // ends at DoNotAllow.
            Result result = Result.Success;

            LineItemPendingStateAction enPendingStateAction = LineItemPendingStateAction.Allow;
           

            try
            {
                if (p_objLineItemPendingStatesSetups != null)
                {
                    //check collections.

                    if (Converter.CastToInt(p_drRow["COLLECTIONSKEY"]) > 1)
                    {
                        // Early return: the out value is set here because the assignment at the
                        // end is skipped.
                        p_edAction = LineItemPendingStateAction.DoNotAllow;
                        return result;
                    }

                    //Check lien
                    if (Converter.CastToInt(p_drRow["ADDRESSLIENKEY"]) > 1)
                    {
                        GetCollectionsAction(p_objLineItemPendingStatesSetups,LineItemPendingStatus.LegalHold,ref enPendingStateAction);
                    }

                    if (Converter.CastToInt(p_drRow["PARCELLIENKEY"]) > 1 && enPendingStateAction != LineItemPendingStateAction.DoNotAllow)
                    {
                        GetCollectionsAction(p_objLineItemPendingStatesSetups,LineItemPendingStatus.LegalHold,ref enPendingStateAction);
                    }

                    //Check PA
                    if (Converter.CastToInt(p_drRow["PAYMENTARRANGEMENTKEY"]) > 1 && enPendingStateAction != LineItemPendingStateAction.DoNotAllow)
                    {
                        GetCollectionsAction(p_objLineItemPendingStatesSetups,LineItemPendingStatus.PaymentArrangement,ref enPendingStateAction);
                    }

                    //Check Bankruptcy
                    if (Converter.CastToInt(p_drRow["BANKRUPTCYKEY"]) > 1 && enPendingStateAction != LineItemPendingStateAction.DoNotAllow)
                    {
                        GetCollectionsAction(p_objLineItemPendingStatesSetups,LineItemPendingStatus.Bankruptcy,ref enPendingStateAction);
                    }

                    //Check Dispute
                    if (Converter.CastToInt(p_drRow["DISPUTEKEY"]) > 1 && enPendingStateAction != LineItemPendingStateAction.DoNotAllow)
                    {
                        GetCollectionsAction(p_objLineItemPendingStatesSetups,LineItemPendingStatus.Dispute,ref enPendingStateAction);
                    }

                    //Check BB
                    if (Converter.CastToInt(p_drRow["BUDGETBILLINGKEY"]) > 1 && enPendingStateAction != LineItemPendingStateAction.DoNotAllow)
                    {
                        GetCollectionsAction(p_objLineItemPendingStatesSetups, LineItemPendingStatus.BudgetBilling, ref enPendingStateAction);
                    }
                }
                else
                {
                    // Without setups, no checks run, so the action returned is Allow along with
                    // the error.
                    result = result + new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "NULL LineItemPendingStatesSetupCollection object in GetMostRestrictedPendingStateAction.");
                }
                                                                                                              
            }
            catch (Exception e)
            {
                // On an exception, the action returned is whatever was reached before the failure.
                result = result + new Result(this, ResultCodesApplet.SystemExceptions, ResultSeverity.Error, "Unhandled Exceptions in GetMostRestrictedPendingStateAction." + e.Message);
            }
            
            p_edAction = enPendingStateAction;
            return result;
        }

        private void GetCollectionsAction(ILineItemPendingStatesSetupCollection p_objLineItemPendingStatesSetups, LineItemPendingStatus p_PendingType,ref LineItemPendingStateAction p_edAction)
        {
            // Only the first setup whose pending process matches is looked at. Its Warn or
            // DoNotAllow replaces the current action, while Allow leaves it unchanged. If no setup
            // matches, the action is untouched.
            foreach (ILineItemPendingStatesSetup setup in p_objLineItemPendingStatesSetups)
            {
                if (setup.PendingProcess == p_PendingType)
                {
                    if (setup.CollectionsAction == LineItemPendingStateAction.DoNotAllow)
                    {
                        p_edAction = setup.CollectionsAction;
                        break;
                    }
                    if (setup.CollectionsAction == LineItemPendingStateAction.Warn)
                    {
                        p_edAction = setup.CollectionsAction;
                        break;
                    }
                    break;
                }
            }

        }

        #region Private Functions


        /// <summary>
        /// Gets the grid state object.
        /// </summary>
        /// <param name="sGridId"></param>
        /// <param name="gsGridState"></param>
        /// <returns></returns>
        private Result GetGridState(string p_sGridId, out GridState p_gsGridState)
        {
            Result result = Result.Success;

            GridState gsGridState = null;

            // Find control value from applet's internal collection + page's internal collection
            object gsObject = this.GetControlValueContaining(p_sGridId);
            // A missing control adds a NOTFOUNDControl error. A value that is not a GridState
            // yields a null out value with a success result.
            if (gsObject != null)
            {
                gsGridState = gsObject as GridState;                
            }
            else
            {
                result = result + new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, "Control " + p_sGridId + " NOT FOUND in GetGridState.");
            }

            p_gsGridState = gsGridState;
            return result;
        }

        /// <summary>
        /// Collect accounts based on the action passed.
        /// </summary>
        /// <param name="p_sGridId"></param>
        /// <param name="p_enAction"></param>
        /// <returns></returns>
        private Result CollectAccountsBasedOnAction(string p_sGridId, PageAction p_enAction)
        {
            Result result = Result.Success;            

            // Local vars.
            GridState gridState;

            if ((p_sGridId != null) && (p_sGridId.Length > 0))
            {
                result = GetGridState(p_sGridId, out gridState);
                if (result.IsSuccess)
                {
                    // Collect Specific needs exactly one row. For example, three selected rows
                    // give the SelectIndividualAccount message for Collect Specific, while Collect
                    // passes all three to the child applet.
                    if ((gridState.SelectedRows.Count > 1) && (p_enAction == PageAction.CollectSpecific))
                    {
                        result = result + DisplayMessage("SelectIndividualAccount");
                    }        
                    else if (gridState.SelectedRows.Count > 0)
                    {
                        if (p_enAction == PageAction.CollectSpecific)
                        {
                                // Only for the single account of Collect Specific: the account is
                                // loaded by key, and if it is on budget billing, the PayUpToDate
                                // action is looked up.
                                IAccount account = ServerApplication.NewComponent<IAccount>();
                                account.AccountKey = Converter.CastToInt(gridState.SelectedRows[0].Cells["COLLECTIONAccountKey"].Value);
                                result += account.LoadByKey();
                                if (result.IsSuccess && account.AccountKey > 1 && account.OnBudgetBilling)
                                {
                                    // In our case, the account is in PayUpToDate state, since the pendingType is collection, so we find out the collections action
                                    var psChecker = ServerApplication.NewComponent<ILineItemPendingStates>();
                                    LineItemPendingStateAction action = default(LineItemPendingStateAction);
                                    result += psChecker.GetBudgetBillingPendingStateAction(LineItemPendingStatus.PayUpToDate, ref action);
                                    if (result.IsSuccess)
                                    {
                                        if (action == LineItemPendingStateAction.DoNotAllow)
                                        {
                                            // DoNotAllow stops here with a warning result, and no
                                            // child applet is opened.
                                            return new Result(this, 0, ResultSeverity.Warning, ServerApplication.Strings.LoadLocalString("BBToCollectionDisallow", this));
                                        }
                                        if (action == LineItemPendingStateAction.Warn)
                                        {
                                            // On Warn, the grid ID is saved and a Yes/No box
                                            // opens. OnConfirmBBtoCollectionWarning continues the
                                            // collection on Yes, and any other answer ends the
                                            // flow.
                                            this.SaveStateValue(m_STATE_GridId, p_sGridId);
                                            return OpenMessageBox(ServerApplication.Strings.LoadLocalString("BBToCollectionWarning", this), CmdShowMessageBox.MessageBoxType.YesNo, OnConfirmBBtoCollectionWarning, CmdShowMessageBox.MessageBoxButton.Yes);                                           
                                        }                                        
                                    }
                                }
                        }

                        // Keys and numbers are filled in selected-row order, so the two lists stay
                        // index-aligned for the child applet.
                        ArrayList alAccountKeys = new ArrayList(gridState.SelectedRows.Count);
                        ArrayList alAccountNumbers = new ArrayList(gridState.SelectedRows.Count);
                        for (int i = 0; i < gridState.SelectedRows.Count; i++)
                        {
                            int accountKey = Converter.CastToInt(gridState.SelectedRows[i].Cells["COLLECTIONAccountKey"].Value);
                            alAccountKeys.Add(accountKey);

                            String s = Converter.CastToString(gridState.SelectedRows[i].Cells["COLLECTIONAccountNumber"].Value);                                                    
                            alAccountNumbers.Add(s);

                        }
                        // OnCloseCollectPopup runs when the child applet closes, refreshing this
                        // grid.
                        result = result + CallChildApplet(m_COLLECT_SUBSET_APPLETMoniker, new EventDelegate(OnCloseCollectPopup), p_enAction, alAccountKeys, alAccountNumbers);
                    }      
                    else
                    {
                        result = result + DisplayMessage("AccountNotSelected");
                    }
                }

            }
            else
            {
                result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "FAILED to retrieve GridId in CollectAccountsBasedOnAction().");
            }
            return result;
        }

        public Result OnConfirmBBtoCollectionWarning(params object[] p_objInput)
        {
            Result result = Result.Success;
            if (p_objInput[0] != null && Converter.CastToString(p_objInput[0]).Equals("Yes"))
            {
                // The grid is found again from the saved ID, and only the first selected row is
                // sent, since this path comes only from Collect Specific with a single row.
                string sGridId = Converter.CastToString(this.GetStateValue(m_STATE_GridId));
                GridState gridState;
                result = GetGridState(sGridId, out gridState);

                ArrayList alAccountKeys = new ArrayList(gridState.SelectedRows.Count);
                ArrayList alAccountNumbers = new ArrayList(gridState.SelectedRows.Count);
                                
                int accountKey = Converter.CastToInt(gridState.SelectedRows[0].Cells["COLLECTIONAccountKey"].Value);
                alAccountKeys.Add(accountKey);

                string s = Converter.CastToString(gridState.SelectedRows[0].Cells["COLLECTIONAccountNumber"].Value);
                alAccountNumbers.Add(s);

                // The budget-billing check is not repeated here, because the user has already
                // accepted the warning.
                result = result + CallChildApplet(m_COLLECT_SUBSET_APPLETMoniker, new EventDelegate(OnCloseCollectPopup), PageAction.CollectSpecific, alAccountKeys, alAccountNumbers);
            }

            return result;
        }

        /// <summary>
        /// RemoveAccounts
        /// </summary>
        /// <returns></returns>
        private Result RemoveAccounts()
        {
            Result result = Result.Success;
            
            GridState gridState ;
            string sGridId = this.GetStateValue(m_STATE_GridId).ToString();

            if ((sGridId != null) && (sGridId.Length >0))
            {
                result = GetGridState(sGridId, out gridState);
                if (result.IsSuccess && gridState.SelectedRows.Count > 0)
                {
                    // Collects the keys of accounts that failed to load, as in "12, 34, ". The
                    // trailing comma and space are trimmed before display, giving "12, 34".
                    string s = "";
                    for (int i = 0; i < gridState.SelectedRows.Count; i++)
                    {
                        //1. Load Account
                        int accountKey = Converter.CastToInt(gridState.SelectedRows[i].Cells["COLLECTIONAccountKey"].Value);
                        // The account is created through the moniker for the current user. If the
                        // result is not an IAccount, that row is skipped with no message.
                        IAccount account = this.NewComponent(m_AccountMoniker, this.CurrentUser) as IAccount;


                        if (account != null)
                        {
                            account.AccountKey = accountKey;
                            Result loadResult = account.LoadByKey();
                            result = result + loadResult;
                            if (loadResult.IsSuccess)
                            {
                                // Clearing the eligibility flag is the whole removal. An Update
                                // failure is merged into the result, but that key is not added to
                                // the failed list.
                                account.IsCollectionsEligible = false;
                                result += account.Update();
                            }
                            else
                            {
                                s = s + accountKey.ToString() + ", ";
                            }
                        }

                    }

                    // The grid is refreshed once, after all updates, so it reflects the changed
                    // accounts before any failure message opens.
                    result += RefreshGrid(gridState);
                    if (s.Length > 0)
                    {
                        s = s.Remove(s.Length - 2);
                        result = result + OpenMessageBox(@"Cannot load accounts having following AccountsKeys " + s + ".");
                    }

                }
            }
            else
            {
                result = new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "FAILED to retrieve GridId in OnClickRemoveAccounts().");
            }

            return result;
        }    




        #endregion
    }
}
