/*
 * Builds a to-do grid of lien-eligible accounts and lets the user lien, lien-specific or remove
 * the selected rows. InitializeToDoListGrid defines the columns, stores the grid ID in applet
 * state under "GridId" and fills the grid through RefreshGrid. The lien commands gather the
 * selected rows' keys and numbers and open the collect-subset child applet, whose close callback
 * refreshes the grid and reselects the returned keys. For lien-specific on an account on budget
 * billing, the pending-state setup can block the action or first ask a Yes/No question whose
 * callback continues it. Removal goes through a Yes/No confirmation whose callback clears each
 * account's lien-eligible flag. The callbacks find the grid only through the stored ID, so it must
 * be saved before any of them run.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using CallBackEvent = Welririx.UI.Web.Events.EventDelegate;
using MessageBoxType = Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType;
using MessageBoxButton = Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxButton;
using TextFormats = Welririx.UI.Web.Controls.EditBox.TextFormats;
using GridColumn = Welririx.UI.Web.Controls.GridColumn;
using GridState = Welririx.UI.Web.Controls.GridState;
using DataType = Welririx.UI.Web.Controls.DataType;
using GridColumnSortMethod = Welririx.UI.Web.Controls.GridColumnSortMethod;
using MenuCommand = Welririx.UI.Web.Controls.MenuCommand;
using MenuCommandCollection = Welririx.UI.Web.Controls.MenuCommandCollection;
using Paging = Welririx.Core.Data.Paging;
using System.Web;

namespace Welririx.Billing
    {
	/// <summary>
	/// Passed to the child applet to say what to do with the accounts. This applet sends only Lien
	/// or LienSpecific, and LienSpecific also turns on the single-row and budget-billing checks
	/// below.
	/// </summary>
	internal enum PageAction
	    {
		Collect,
		CollectSpecific,
		Lien,
		LienSpecific
	    }

 	/// <summary>
 	/// Supplies the base collections applet with LIEN-prefixed column names, the lien-eligible
 	/// account loads and the pending-state rules for liens. It also handles the grid's menu
 	/// commands and message-box callbacks.
 	/// </summary>
 	public class LienToDoListApplet : CollectionsBaseApplet
	    {
		private const string m_AccountMoniker = "Welririx.Billing.Account";
		private const string m_ACCOUNTSMoniker = "Welririx.Billing.AccountCollection";
        private const string m_ACCOUNTMoniker = "Welririx.Billing.Account";
        private const string m_LIPSSetupMoniker = "Welririx.Billing.LineItemPendingStatesSetupCollection";
		/// <summary>
		/// Moniker of the child applet that both lien commands open, with OnCloseLienPopup as its
		/// close callback.
		/// </summary>
		private const string m_COLLECT_SUBSET_APPLETMoniker = "Welririx.Billing.CollectSubsetApplet";
		/// <summary>
		/// State key for the grid ID. It is written when the grid is set up and before the
		/// budget-billing warning, read by the callbacks, and cleared in CleanUpStateSettings.
		/// </summary>
		private const string m_STATE_GridId = "GridId";
		// Properties
		protected override string TransactionAmount
		    {
			// These four properties give the base class the column names of this applet's data, so
			// they must stay in step with the columns defined in InitializeToDoListGrid.
			get { return "LIENTranAmt"; }
		    }

		protected override string AccountKey
		    {
			get { return "LIENACCOUNTKEY"; }
		    }

		protected override string Route
		    {
			get { return "LIENROUTE"; }
		    }

		protected override string Cycle
		    {
			get { return "LIENCycle"; }
		    }


		// Overrides
		protected override void CleanUpStateSettings()
		    {
			base.CleanUpStateSettings();

			// Cleared after the base cleanup so that later callbacks cannot pick up a grid ID from
			// an earlier session.
			this.ClearStateValue(m_STATE_GridId);
		    }

		// Class Event Methods
		public Result InitView(object key)
		    {
			Result resReturn = Result.Success;

			return resReturn;
		    }

		// To Do List Applet Members
		public override Result InitializeToDoListGrid(Welririx.UI.Web.Controls.Grid p_grid, Welririx.Core.AccessControl.IAccessUser p_user, StringDictionary p_parameters)
		    {
			Result resReturn = Result.Success;

			SaveStateValue(m_STATE_GridId, p_grid.ID);

			// Set up the columns for the grid
			Welririx.UI.Web.Controls.Grid grdMain = p_grid;
			grdMain.ID = "grdLienAccounts";
			grdMain.Columns.Clear();
			grdMain.MultiSelect = true;
			grdMain.CanSort = true;
			// The key column is what SelectRowByKey matches when OnCloseLienPopup reselects rows
			// after the child applet closes.
			grdMain.KeyColumn = "LIENAccountKey";
			grdMain.MaxSelectCount = GetEligibleAccountForSelection();

			GridColumn column;

			// Account Key - required for processing
			column = new GridColumn("LIENAccountKey", "Account Key");
			column.DataType = DataType.Long;
			column.Format = TextFormats.Text;
			// Hidden from the user but still loaded, because every handler reads the account key
			// from this cell of the selected rows.
			column.HideAlways = true;
			column.ToolTip = "Account Key";
			grdMain.Columns.Add(column);

			// Account Number
			column = new GridColumn("LIENAccountNumber", "Account #");
			column.DataType = DataType.String;
			column.Width = new System.Web.UI.WebControls.Unit(175, System.Web.UI.WebControls.UnitType.Pixel);
			column.Format = TextFormats.AlphaNumeric;
            column.ToolTip = "Customer Account";
			column.ZoomAccessID = 36321;
			// Zooming on an account number opens the account viewer, using the hidden key column
			// to choose the account.
			column.ZoomColumn = "LIENAccountKey";
			column.Zoom = "Welririx.Billing.AccountInformationViewerApplet";
			column.SortProviderAs = "LIENAccountNumber";
			grdMain.Columns.Add(column);

			// Sort
			grdMain.SortColumn = "LIENAccountNumber";
			// The grid opens sorted by account number, highest first.
			grdMain.SortAscending = false;

			// TranAmt
			column = new GridColumn("LIENTranAmt", "Lien Eligible Balance");
			column.DataType = DataType.Currency;
			column.Format = TextFormats.CurrencyComma;
			column.DecimalPlaces = 2;
			column.ToolTip = "Lien Eligible Balance";
			column.SortMethod = GridColumnSortMethod.DropDownList;
			grdMain.Columns.Add(column);

			// Check for 'CanShowRoutesAndCycles' before adding columns
			if (CanShowRoutesAndCycles)
			    {
				// Route
				column = new GridColumn("LIENRoute", "Route");
				column.DataType = DataType.String;
				column.Format = TextFormats.AlphaNumeric;
				column.Width = new System.Web.UI.WebControls.Unit(70, System.Web.UI.WebControls.UnitType.Pixel);
				column.HideAlways = false;
				column.ToolTip = "Route";
				column.SortMethod = GridColumnSortMethod.DropDownList;
				grdMain.Columns.Add(column);

				// Cycle
				column = new GridColumn("LIENCycle", "Cycle");
				column.DataType = DataType.String;
				column.Format = TextFormats.AlphaNumeric;
				column.Width = new System.Web.UI.WebControls.Unit(70, System.Web.UI.WebControls.UnitType.Pixel);
				column.HideAlways = false;
				column.ToolTip = "Cycle";
				column.SortMethod = GridColumnSortMethod.DropDownList;
				grdMain.Columns.Add(column);
			    }

			// Service Address
			column = new GridColumn("LIENAddress", "Service Address");
			column.DataType = DataType.String;
			column.Width = new System.Web.UI.WebControls.Unit(200, System.Web.UI.WebControls.UnitType.Pixel);
			column.Format = TextFormats.AlphaNumeric;
			column.HideAlways = false;
			column.ToolTip = "Service Address";
            column.SortProviderAs = "LIENAddress";
			grdMain.Columns.Add(column);

			// Load configuration and populate grid
			resReturn += RefreshGrid(grdMain);

			return resReturn;
		    }

		/// <summary>
		/// Does no validation and always returns success.
		/// </summary>
		public override Result OnValidate()
		    {
			Result resReturn = Result.Success;

			return resReturn;
		    }


		public override Result PopulateToDoListActionCommands(Welririx.UI.Web.Controls.MenuCommandCollection p_commands)
		    {
			Result resReturn = Result.Success;

			// The second argument names the public handler method in this class for each command,
			// so renaming a handler means changing its string here too.
			p_commands.Add(new MenuCommand("Lien", "OnClickLienAccounts"));
			p_commands.Add(new MenuCommand("Lien Specific", "OnClickLienSpecificAccounts"));
			p_commands.Add(new MenuCommand("Remove", "OnClickRemoveAccounts"));

			return resReturn;
		    }

		public override Result UpdateToDoListGrid(string p_gridId, Welririx.UI.Web.Controls.GridState p_gsState, Welririx.Core.AccessControl.IAccessUser p_user, StringDictionary p_parameters)
		    {
			Result resReturn = Result.Success;

			//Populate the Grid with the Customer Accounts
			resReturn = OnClickRefreshAccounts(p_gridId);

			return resReturn;
		    }

		public Result OnClickRemoveAccounts(string sGridId)
		    {
			Result resReturn = Result.Success;

			// A null or empty grid ID gives a failed result, and no message is shown.
			if (sGridId != null && sGridId.Length > 0)
			    {
				GridState gridState;
				resReturn = GetGridState(sGridId, out gridState);

				if (resReturn.IsSuccess)
				    {
					if (gridState.SelectedRows.Count > 0)
					    {
						// Nothing is removed here. The Yes/No box opened by DisplayMessage routes
						// a Yes to OnConfirmRemove, which does the work.
						resReturn += this.DisplayMessage("RemoveSelectedLien");
					    }
					else
					    {
						resReturn += this.DisplayMessage("AccountNotSelected");
					    }
				    }
			    }
			else
			    {
				resReturn = new Result(
					      this,
					      ResultCodesApplet.FAILEDOperation,
					      ResultSeverity.Error,
					      "FAILED to retrieve GridId in OnClickRemoveAccounts().");
			    }

			return resReturn;
		    }

		public Result OnClickLienAccounts(string sGridId)
		    {
			Result resReturn = Result.Success;



			// The shared worker does all the checks. Adding its result to Success keeps any
			// failure it reports.
			resReturn += LienAccountsBasedOnAction(sGridId, PageAction.Lien);

			return resReturn;
		    }

		public Result OnClickLienSpecificAccounts(string sGridId)
		    {
			Result resReturn = Result.Success;



			resReturn += LienAccountsBasedOnAction(sGridId, PageAction.LienSpecific);

			return resReturn;
		    }

		public Result OnCloseLienPopup (params object[] p_objAccounts)
		    {
			Result resReturn = Result.Success;
			// The grid ID comes from state because the child applet's callback does not receive
			// it.
			string sGridId = this.GetStateValue(m_STATE_GridId).ToString();

			GridState gridState;
			resReturn = GetGridState(sGridId, out gridState);

			if (resReturn.IsSuccess)
			    {
				resReturn += RefreshGrid(gridState);
				// p_objAccounts holds the account keys handed back by the child applet. They are
				// reselected after the refresh so that the selection applies to the reloaded rows.
				// For example, keys 12 and 40 select the rows whose LIENAccountKey is 12 and 40.
				if(resReturn.IsSuccess && p_objAccounts != null && p_objAccounts.Length > 0)
				    {
					for (int i = 0; i< p_objAccounts.Length; i++)
					    {
						gridState.SelectRowByKey(Converter.CastToInt(p_objAccounts[i]),true);
					    }
				    }
			    }

			return resReturn;
		    }

		public Result OnClickRefreshAccounts(string sGridId)
		    {
			Result resReturn = Result.Success;

			if (sGridId != null && sGridId.Length > 0)
			    {
				GridState gridState;
				resReturn = GetGridState(sGridId, out gridState);
				if (resReturn.IsSuccess)
				    {
					resReturn += RefreshGrid(gridState);
				    }
			    }
			else
			    {
				resReturn += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "FAILED to retrieve GridId in OnClickRefreshAccounts().");
			    }

			return resReturn;
		    }

		protected override Paging.FreeFormPager GetEligibleAccounts(IAccountCollection accounts)
		    {
			Paging.FreeFormPager pager = null;

			// Loads the accounts that are lien-eligible as of now into a pager, with the integer
			// default as the first argument.
			Result result = accounts.LoadLienEligibleAccounts(
					     NullDefault.IntDefault,
					     DateTime.Now,
					     out pager);
			result.Assert();
			return pager;
		    }

		protected override bool IsBBPendingStateAllowed(ILineItemPendingStatesSetupCollection psSetup)
		    {
			// Returns true unless some setup row pairs budget billing with a Disallow lien action.
			// For example, {BudgetBilling, Warn} gives true and {BudgetBilling, Disallow} gives
			// false.
			return !psSetup.Cast<ILineItemPendingStatesSetup>()
					.Any(x => x.PendingProcess == LineItemPendingStatus.BudgetBilling
					    && x.LienAction == LineItemPendingStateAction.Disallow);
		    }

		protected override DataTable GetLineItems(IAccountCollection accounts, ICollection batch)
		    {
			DataTable table = null;
			// This overload loads only the accounts in the batch, into a DataTable. Cast<int>
			// requires every batch element to be a boxed int, or the enumeration throws.
			Result result = accounts.LoadLienEligibleAccounts(
					    batch.Cast<int>(),
					    DateTime.Now,
					    out table);
			result.Assert();
			return table;
		    }


		//To Display Message in the message box
		private Result DisplayMessage(string p_sMsgID)
		    {
			Result resReturn = Result.Success;

			// The message ID itself is the fallback text when no string table is available.
			string sMessage = p_sMsgID;

			//Now your applet can use ServerApplication.Strings
			if (ServerApplication.Strings != null)
			    {
				resReturn = ServerApplication.Strings.LoadLocalString(ref sMessage, this,
								       p_sMsgID);
			    }

			if (resReturn.IsSuccess)
			    {
				// Only the remove prompt is a Yes/No box with a callback. Every other ID gets a
				// plain OK box.
				if (p_sMsgID.Equals("RemoveSelectedLien"))
				    {
					resReturn += OpenMessageBox
						
						(
						    sMessage,
						    MessageBoxType.YesNo,
						    new CallBackEvent(this.OnConfirmRemove),
						    MessageBoxButton.Yes);
				    }
				else
				    {
					resReturn += OpenMessageBox(sMessage, MessageBoxType.OK);
				    }
			    }
			else
			    {
				// When the local string cannot be loaded, an error is added and no box is shown.
				resReturn += new Result(this, ResultCodesApplet.FAILEDOperation,
							ResultSeverity.Error,
							"Unable to read resource file in DisplayMessage.");
			    }

			return resReturn;
		    }

		private Result GetGridState(string p_sGridId, out GridState p_gsGridState)
		    {
			Result resReturn = Result.Success;
			GridState gridState = null;

			object control = GetControlValueContaining(p_sGridId);

			if (control != null)
			    {
				// If a control is found but is not a GridState, the out value is null while the
				// result stays successful.
				gridState = control as GridState;
			    }
			else
			    {
				resReturn += new Result(
						 this,
						 ResultCodesApplet.NOTFOUNDControl,
						 ResultSeverity.Error,
						 "Control " + p_sGridId + " NOT FOUND in GetGridState.");
			    }

			p_gsGridState = gridState;
			return resReturn;
		    }

		private Result LienAccountsBasedOnAction(string p_sGridId, PageAction p_enAction)
		    {
			Result resReturn = Result.Success;

			if (p_sGridId != null && p_sGridId.Length > 0)
			    {
				GridState gridState;
				resReturn = GetGridState(p_sGridId, out gridState);

				if (resReturn.IsSuccess)
				    {
					// Lien-specific works on exactly one account. With 3 rows selected,
					// LienSpecific shows SelectIndividualAccount and stops, while Lien goes on
					// with all 3.
					if (gridState.SelectedRows.Count > 1 && p_enAction == PageAction.LienSpecific)
					{
						resReturn += this.DisplayMessage("SelectIndividualAccount");
					}
					else if (gridState.SelectedRows.Count > 0)
					    {
						//Logic is needed to ensure that unless Account(s) are selected we should 
						//not show "Enter Reason Code" Popup Applet
						if (p_enAction == PageAction.LienSpecific)
						{
							//Check whether BB is in process or it is on BB
							IAccount objAccount = ServerApplication.NewComponent<IAccount>();
							// Only the first row is checked, because the branch above ensures that
							// lien-specific has exactly one row selected here.
							objAccount.AccountKey = Converter.CastToInt(gridState.SelectedRows[0].Cells["LIENAccountKey"].Value);

							resReturn += objAccount.LoadByKey();
							// The budget-billing check runs only when the account loads with a key
							// above 1 and is on budget billing. Otherwise the flow falls through
							// to the child applet.
							if (resReturn.IsSuccess && objAccount.AccountKey > 1 && objAccount.OnBudgetBilling)
							{
								//Get line item pending state action to Budget Billing
								ILineItemPendingStates objLIPendingState = ServerApplication.NewComponent<ILineItemPendingStates>();
								LineItemPendingStateAction lienAction = new LineItemPendingStateAction();
								// Asks what the budget-billing pending state allows for a lien.
								resReturn += objLIPendingState.GetBudgetBillingPendingStateAction(
									LineItemPendingStatus.Lien, ref lienAction);

								//Check whether the BB to Lien is disallowed or required warning.
								if (resReturn.IsSuccess)
								{
									if (lienAction == LineItemPendingStateAction.Disallow)
									{
										// Disallow returns an informational result with the
										// localized text at once. The child applet is not opened,
										// and earlier results in resReturn are not included.
										return new Result(this, 0L, ResultSeverity.Information,
											ServerApplication.Strings.LoadLocalString("BBToLienDisallow",this));
          
									}
									else if (lienAction == LineItemPendingStateAction.Warn)
									{
										// The grid ID is saved so that OnConfirmBBtoLienWarning
										// can find the grid. Returning here defers the child
										// applet until the user answers Yes.
										SaveStateValue(m_STATE_GridId, p_sGridId);
										return OpenMessageBox(ServerApplication.Strings.LoadLocalString("BBToLienWarning", this),
											MessageBoxType.YesNo, new CallBackEvent(OnConfirmBBtoLienWarning), MessageBoxButton.Yes);
									}
								}
							}
						}
						
						// The two lists are filled in step, so index i of each describes the same
						// selected row.
						ArrayList arrAccounts = new ArrayList(gridState.SelectedRows.Count);
						ArrayList arrAccountNumbers = new ArrayList(gridState.SelectedRows.Count);

						for (int idx = 0; idx < gridState.SelectedRows.Count; idx++)
						    {
							int accountKey = Converter.CastToInt(gridState.SelectedRows[idx].Cells["LIENAccountKey"].Value);
							arrAccounts.Add(accountKey);
							string accountNumber = Converter.CastToString(gridState.SelectedRows[idx].Cells["LIENAccountNumber"].Value);
							arrAccountNumbers.Add(accountNumber);
						    }

						// The child applet gets the action and both lists, and it calls
						// OnCloseLienPopup when it closes.
						resReturn += CallChildApplet(m_COLLECT_SUBSET_APPLETMoniker,
						      new CallBackEvent(this.OnCloseLienPopup), p_enAction, arrAccounts, arrAccountNumbers);
					    }
					else
					    {
						resReturn += DisplayMessage("AccountNotSelected");
					    }
				    }
			    }
			else
			    {
				resReturn = new Result(
					      this,
					      ResultCodesApplet.FAILEDOperation,
					      ResultSeverity.Error,
					      "FAILED to retrieve GridId in LienAccountsBasedOnAction().");
			    }

			return resReturn;
		    }

		public Result OnConfirmBBtoLienWarning(params object[] p_objInput)
		{
			Result resReturn = Result.Success;
			string sGridId;

			// Only an answer of "Yes" continues. Any other answer ends the flow without opening
			// the child applet.
			if (p_objInput[0] != null && Converter.CastToString(p_objInput[0]).Equals("Yes"))
			{
				sGridId = Converter.CastToString(GetStateValue(m_STATE_GridId));
				GridState gridState;
				resReturn = GetGridState(sGridId, out gridState);

				ArrayList arrAccounts = new ArrayList(gridState.SelectedRows.Count);
				ArrayList arrAccountNumbers = new ArrayList(gridState.SelectedRows.Count);

				// Only the first selected row is used, matching the single-account rule that led
				// to this warning.
				int accountKey = Converter.CastToInt(gridState.SelectedRows[0].Cells["LIENAccountKey"].Value);
				arrAccounts.Add(accountKey);
				string accountNumber = Converter.CastToString(gridState.SelectedRows[0].Cells["LIENAccountNumber"].Value);
				arrAccountNumbers.Add(accountNumber);

				resReturn += CallChildApplet(m_COLLECT_SUBSET_APPLETMoniker,
					  new CallBackEvent(this.OnCloseLienPopup), PageAction.LienSpecific, arrAccounts, arrAccountNumbers);
			}
			return resReturn;
		}

		protected override Result GetMostRestrictedPendingStateAction(DataRow p_drRow,
													   ILineItemPendingStatesSetupCollection p_objLineItemPendingStatesSetups,
													   out LineItemPendingStateAction p_edAction)
		    {
			Result resReturn = Result.Success;

			// Starts at Allow. The checks below can only raise it to Warn or Disallow, never lower
			// it.
			LineItemPendingStateAction edAction = LineItemPendingStateAction.Allow;

			try
			    {
				if (p_objLineItemPendingStatesSetups != null)
				    {
					//NOTE: Lien is checked first as Lien on premise overrides all the states

					//Lien on premise check is performed first, as number of records
					//retrieved on a MyWork are expected to less than Lien on non-premise records
					//so the logic will terminated earlier because of the check on the premise                    
					if (Converter.CastToInt(p_drRow["ADDRESSLIENKEY"]) > 1 || Converter.CastToInt(p_drRow["PARCELLIENKEY"]) > 1)
					    {
						p_edAction = LineItemPendingStateAction.Disallow;
						return resReturn;
					    }

					//Check for Collections On Pendin State
					if (Converter.CastToInt(p_drRow["COLLECTIONSKEY"]) > 1 && edAction != LineItemPendingStateAction.Disallow)
					    {
						GetLienAction(p_objLineItemPendingStatesSetups, LineItemPendingStatus.Collections, ref edAction);
					    }

					//Check for Payment Arrangements Pending State
					if (Converter.CastToInt(p_drRow["PAYMENTARRANGEMENTKEY"]) > 1 && edAction != LineItemPendingStateAction.Disallow)
					    {
						GetLienAction(p_objLineItemPendingStatesSetups, LineItemPendingStatus.PaymentArrangement, ref edAction);
					    }

					//Check for Bankruptcy Pending State
					if (Converter.CastToInt(p_drRow["BANKRUPTCYKEY"]) > 1 && edAction != LineItemPendingStateAction.Disallow)
					    {
						GetLienAction(p_objLineItemPendingStatesSetups, LineItemPendingStatus.Bankruptcy, ref edAction);
					    }

					//Check for Dispute Pending State
					if (Converter.CastToInt(p_drRow["DISPUTEKEY"]) > 1 && edAction != LineItemPendingStateAction.Disallow)
					    {
						GetLienAction(p_objLineItemPendingStatesSetups, LineItemPendingStatus.Dispute, ref edAction);
					    }

					//Check for Budget Billing Pending State
					if (Converter.CastToInt(p_drRow["BUDGETBILLINGKEY"]) > 1 && edAction != LineItemPendingStateAction.Disallow)
					    {
						GetLienAction(p_objLineItemPendingStatesSetups, LineItemPendingStatus.BudgetBilling, ref edAction);
					    }
				    }
				else
				    {
					// With no setup collection, the action stays Allow and an error is added.
					resReturn += new Result(
							 this,
							 ResultCodesApplet.NULLComponent,
							 ResultSeverity.Error,
							 "NULL LineItemPendingStatesSetupCollection object in GetMostRestrictedPendingStateAction.");
				    }
			    }
			catch (Exception a_exc)
			    {
				resReturn += new Result(this, ResultCodesApplet.SystemExceptions, ResultSeverity.Error,
							"Unhandled Exceptions in GetMostRestrictedPendingStateAction." + a_exc.Message);
			    }

			p_edAction = edAction;
			return resReturn;
		    }

		private void GetLienAction(ILineItemPendingStatesSetupCollection p_objLineItemPendingStatesSetups,
									   LineItemPendingStatus p_PendingType,
									   ref LineItemPendingStateAction p_edAction)
		{
			// The first setup row for the pending type decides: Disallow or Warn replace the
			// action, and anything else leaves it as it is. Later rows of the same type are
			// ignored, and with no matching row the action does not change.
			foreach (ILineItemPendingStatesSetup l_objLIPsSetup in p_objLineItemPendingStatesSetups)
			{
				if (l_objLIPsSetup.PendingProcess == p_PendingType)
				{
					if (l_objLIPsSetup.LienAction == LineItemPendingStateAction.Disallow)
					{
						p_edAction = l_objLIPsSetup.LienAction;
						break;
					}
					else if (l_objLIPsSetup.LienAction == LineItemPendingStateAction.Warn)
					{
						p_edAction = l_objLIPsSetup.LienAction;
						break;
					}
					else
					{
						break;
					}
				}
			}
		}

		private Result RemoveAccounts()
		    {
			Result resReturn = Result.Success;
			// Reached only from the confirmation callback, so the grid ID has to come from state.
			string sGridId = GetStateValue(m_STATE_GridId).ToString();

			if (sGridId != null && sGridId.Length > 0)
			    {
				GridState gridState;
				resReturn = GetGridState(sGridId, out gridState);

				// With no rows selected, or if the grid is not found, nothing is changed.
				if (resReturn.IsSuccess && gridState.SelectedRows.Count > 0)
				    {
					string batchLoadError = "";
					for (int idx = 0; idx < gridState.SelectedRows.Count; idx++)
					    {
						int accountKey = Converter.CastToInt(gridState.SelectedRows[idx].Cells["LIENAccountKey"].Value);
						// A new component is created for each row. If it is not an IAccount, that
						// row is skipped without a message.
						IAccount account = this.NewComponent(m_AccountMoniker,
									 this.CurrentUser) as IAccount;
						if (account != null)
						    {
							account.AccountKey = accountKey;
							Result loadResult = account.LoadByKey();
							resReturn += loadResult;
							// Keys that fail to load are collected and reported together.
							if (loadResult.IsSuccess)
							    {
								// The account is marked not lien-eligible only after it loads, so
								// no update is attempted for keys that failed to load.
								account.IsLienEligible = false;
								resReturn += account.Update();
							    }
							else
							    {
								batchLoadError = batchLoadError + accountKey.ToString() + ", ";
							    }
						    }
					    }
					// The grid is refreshed once, after all updates, so the removed accounts are
					// reloaded together.
					resReturn += RefreshGrid(gridState);

				        if (batchLoadError.Length > 0)
				        	{
				                batchLoadError = batchLoadError.Remove(batchLoadError.Length - 2);
						resReturn += OpenMessageBox("Cannot load accounts having following AccountsKeys " + batchLoadError + ".");
					}
				    }
			    }
			else
			    {
				resReturn = new Result(
					      this,
					      ResultCodesApplet.FAILEDOperation,
					      ResultSeverity.Error,
					      "FAILED to retrieve GridId in OnClickRemoveAccounts().");
			    }

			return resReturn;
		    }

		public Result OnConfirmRemove(params object[] p_objResponse)
		    {
			Result resReturn = Result.Success;

			//Check if User Has selected YES InResponse to any confirmation messageBox
			if (p_objResponse.Length > 0 && Converter.CastToString(p_objResponse[0]).Equals("Yes"))
			    {
				resReturn += RemoveAccounts();
			    }

			return resReturn;
		    }
	    }
    }
