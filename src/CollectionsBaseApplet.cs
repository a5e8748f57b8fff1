/*
 * Fills a grid of eligible collection accounts one page at a time and writes derived columns into
 * each page's rows. RefreshGrid gets a FreeFormPager from the subclass and hooks
 * AfterDataSourcePage, so each page the pager later fetches on its own also passes through
 * PopulateGrid. It then populates the first page at once. PopulateGrid totals each account's line
 * items whose most restrictive pending-state action is exclude or suspend, then fills route and
 * cycle columns when both licenses are present. Subclasses supply the column names, the account
 * query, the line-item query and the pending-state rules.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Derived;
using Welririx.Core.Data.Paging;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Applets;
using Welririx.UI.Web.Controls;
using Welririx.Resources;
using Welririx.Core.AccountInfoProviders;
using Welririx.Core.ConfigurationNew.Derived.Billing;
using Welririx.Core.AccessControl;

namespace Welririx.Billing
{
    public abstract class CollectionsBaseApplet : VisualApplet, IToDoList
    {
        #region Abstract properties and methods
        /// <summary>
        /// These four string properties are column names. PopulateGrid reads account keys from the
        /// AccountKey column and writes totals, routes and cycles into the TransactionAmount, Route
        /// and Cycle columns of the pager's rows.
        /// </summary>
        protected abstract string TransactionAmount { get; }
        protected abstract string AccountKey { get; }
        protected abstract string Route { get; }
        protected abstract string Cycle { get; }
        /// <summary>
        /// Reports through p_edAction the pending-state action for one line-item row. PopulateGrid
        /// adds that row's TRANAMT to the account total only when the action is Exclude_LineItem or
        /// Suspend_LineItem.
        /// </summary>
        protected abstract Result GetMostRestrictedPendingStateAction(DataRow p_drRow, ILineItemPendingStatesSetupCollection p_objLineItemPendingStatesSetups, out LineItemPendingStateAction p_edAction);
        #endregion // Abstract properties and methods

        #region IToDoList implementation

        public abstract Result InitializeToDoListGrid(Grid oGrid, IAccessUser oUser, StringDictionary oParameters);
        public abstract Result OnValidate();
        public abstract Result PopulateToDoListActionCommands(MenuCommandCollection oCommands);

        /// <summary>
        /// This will be called any time the grid wants to update its rows (filters applied, sorting changed, new rows need to be populated).
        /// </summary>
        /// <param name="sGridId">The grid ID passed to us when we are being called.</param>
        /// <param name="oGridState">The grid state passed to us when we are being called.</param>
        public abstract Result UpdateToDoListGrid(string sGridId, GridState oGridState, IAccessUser oUser, StringDictionary oParameters);
        #endregion // IToDoList implementation
       
        /// <summary>
        /// Returns the pager over eligible accounts. RefreshGrid passes it a newly created account
        /// collection.
        /// </summary>
        protected abstract FreeFormPager GetEligibleAccounts(IAccountCollection accounts);
        /// <summary>
        /// PopulateGrid expects the returned table to carry ACCOUNTKEY, BUDGETBILLINGFLAG and
        /// TRANAMT columns, with TRANAMT castable to decimal.
        /// </summary>
        protected abstract DataTable GetLineItems(IAccountCollection accounts, ICollection batch);
        /// <summary>
        /// Consulted only for budget billing accounts. When it returns false, no total is computed
        /// and the account's transaction-amount column is left untouched.
        /// </summary>
        protected abstract bool IsBBPendingStateAllowed(ILineItemPendingStatesSetupCollection psSetup);

        /// <summary>
        /// Property to determine if we can show Routes and Cycles - 
        /// we can only do this if Utility Billing and Meter Management are both purchased.
        /// </summary>
        protected bool CanShowRoutesAndCycles
        {
            get
            {
                return CurrentUser.HasPurchasedServerLicense("Utility Billing") && CurrentUser.HasPurchasedServerLicense("Water Meter Management");
            }
        }

        /// <summary>
        /// Accepts either a Grid or a bare GridState as grid. Any exception, including a failed
        /// cast for any other type, becomes a FAILEDOperation error result instead of propagating.
        /// </summary>
        protected Result RefreshGrid(object grid)
        {
            var pagerAccounts = NewComponent<IAccountCollection>();
            var result = Result.Success;
            FreeFormPager FFPAccounts = null;

            try
            {
                FFPAccounts = GetEligibleAccounts(pagerAccounts);

                FFPAccounts.AfterPage += AfterDataSourcePage;
                
                //Get new state object if we are given an actual grid
                var state = grid is Grid ? ((Grid)grid).State : (GridState)grid;

                // Selection ranges arrive as zero-based inclusive indexes, while GetPage takes a
                // one-based start and a count, so From=0, To=49 becomes GetPage(1, 50). The
                // handler is detached during the fetch so these rows skip PopulateGrid, then it is
                // reattached.
                state.RecordSelectionDelegate = (args) =>
                {
                    FFPAccounts.AfterPage -= AfterDataSourcePage;

                    var ret = FFPAccounts.GetPage(args.From + 1, (args.To - args.From) + 1);
                    
                    FFPAccounts.AfterPage += AfterDataSourcePage;

                    return ret;
                };

                // Auto paging stays off while the first page is populated and is turned back on in
                // the finally block, even after a failure. If GetEligibleAccounts threw, the pager
                // is null and nothing is re-enabled.
                FFPAccounts.DisableAutoPage();

                //First page of data is here already...
                result += PopulateGrid(FFPAccounts, grid);

                // PopulateGrid returns this code as an information result when the pending-state
                // setup loaded no rows. It is replaced by success, and a localized LIPSNotSetup
                // message box is shown instead.
                if (result.Code == ResultCodesApplet.LineItemPendingStatesNotSetup)
                {
                    result = Result.Success;

                    var message = NullDefault.StringDefault;
                    result += ServerApplication.Strings.LoadLocalString(ref message, this, "LIPSNotSetup");
                    result += OpenMessageBox(message, CmdShowMessageBox.MessageBoxType.OK);
                }
            }
            catch (Exception exception)
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, exception);
            }
            finally
            {
                if (FFPAccounts != null)
                {
                    FFPAccounts.EnableAutoPage();
                }
            }

            return result;
        }

        /// <summary>
        /// Runs for each page the pager fetches by itself and populates it with no grid, so only
        /// the pager's rows change. An event handler cannot return a Result, so a failure is thrown
        /// as ResultException.
        /// </summary>
        private void AfterDataSourcePage(object sender, PagerEventArgs e)
        {
            Result result = Result.Success;
            result += PopulateGrid((FreeFormPager)e.Pager, null);

            if (result.HasFailed)
            {
                throw new ResultException(result);
            }
        }

        /// <summary>
        /// When grid is null, only the pager's rows are changed. Otherwise the rows are pushed into
        /// the Grid or GridState after AcceptChanges.
        /// </summary>
        private Result PopulateGrid(FreeFormPager pager, object grid)
        {
            Result result = Result.Success;
            decimal totalTrans;
            ArrayList accountsWithZeroTrans = new ArrayList();
            bool isLineItmPendStateAllowed = true;

            // The pending-state setup is loaded once per page and shared by every account on it.
            var psSetup = NewComponent<ILineItemPendingStatesSetupCollection>();
            result += psSetup.Load();

            List<int> accountKeys = new List<int>();

            var account = NewComponent<IAccount>();

            // A failed setup load adds a FAILEDLoad error. A load that finds no data replaces the
            // result with LineItemPendingStatesNotSetup and skips all totals.
            if (result.IsSuccess)
            {
                if (!result.IsNoDataFound)
                {
                    var accounts = NewComponent<IAccountCollection>();

                    for (int i = 0; i < pager.Rows.Count; i++)
                    {
                        DataRow row = pager.Rows[i];
                        accountKeys.Add(Converter.CastToInt(row[AccountKey]));
                    }

                    if (accountKeys.Count > 0)
                    {
                        DataTable dtLineItem = new DataTable();
                        // Line items are queried in batches of account keys capped by
                        // MaxBatchUpdateLimit. The running index i walks pager.Rows across all
                        // batches, which relies on the batches keeping the order in which keys
                        // were read from the rows.
                        ListPager<int> batchedAccountKeys = new ListPager<int>(accountKeys);

                        int i = 0;

                        batchedAccountKeys.MaxRecords = ServerApplication.SysConfig.MaxBatchUpdateLimit;

                        foreach (ICollection batch in batchedAccountKeys.Batches)
                        {
                            dtLineItem = GetLineItems(accounts, batch);

                            foreach (int accountKey in batch)
                            {
                                DataRow row = pager.Rows[i];

                                totalTrans = NullDefault.DecimalDefault;

                                // Budget Biller accounts will always have BB line items considered past due amount, 
                                // so we don't need to apply the total calc method based on MRPendState setup
                                
                                // Get LineItems associated with this account.
                                DataRow[] dtLineItemUsage = dtLineItem.Select("ACCOUNTKEY = " + accountKey);

                                // Budget billing is judged from the first line item's
                                // BUDGETBILLINGFLAG. An account with no line items takes the
                                // non-budget path and ends with the default total.
                                if (dtLineItemUsage.Count() > 0 && Converter.CastToString(dtLineItemUsage[0]["BUDGETBILLINGFLAG"]) == "Y")
                                {
                                    isLineItmPendStateAllowed = IsBBPendingStateAllowed(psSetup);
                                }
                                else
                                {
                                    isLineItmPendStateAllowed = true;
                                }

                                // Example: items of 40, 25 and 10 whose actions are
                                // Exclude_LineItem, some other action and Suspend_LineItem give a
                                // total of 50. A failing action lookup is added to result, but the
                                // loop goes on.
                                if (isLineItmPendStateAllowed)
                                {
                                    foreach (DataRow dr in dtLineItemUsage)
                                    {
                                        LineItemPendingStateAction mrStateAction;
                                        result += GetMostRestrictedPendingStateAction(dr, psSetup, out mrStateAction);
                                        if (mrStateAction == LineItemPendingStateAction.Exclude_LineItem || mrStateAction == LineItemPendingStateAction.Suspend_LineItem)
                                        {
                                            totalTrans += (decimal)dr["TRANAMT"];
                                        }
                                    }
                                }

                                // Only a total above NullDefault.DecimalDefault is written.
                                // Otherwise the row's amount column keeps its existing value.
                                if (totalTrans > NullDefault.DecimalDefault)
                                {
                                    row[TransactionAmount] = totalTrans;
                                }
                                else
                                {
                                    accountsWithZeroTrans.Add(Converter.CastToInt(row[AccountKey]));
                                }

                                i++;
                            }
                        }
                    }
                }
                else
                {
                    result = new Result(ResultCodesApplet.LineItemPendingStatesNotSetup, ResultSeverity.Information, string.Empty);
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error, "Failed to Load LineItemPendingStatesSetupCollection object in GetQualifiyingLienAccounts.");
            }

            DataSet accountSRDataSet = null;

            // Runs only if keys were collected, which requires the setup to have loaded rows.
            // Routes and cycles for the whole page come from one call and are copied only while
            // the combined result is still successful.
            if (accountKeys.Count > 0 && CanShowRoutesAndCycles)
            {
                accountSRDataSet = null;
                result += account.LoadCycleRoutes(accountKeys, Route, Cycle, ref accountSRDataSet);
                if (result.IsSuccess && accountSRDataSet != null && accountSRDataSet.Tables.Count > 0)
                {
                    for (int i = 0; i < accountSRDataSet.Tables[0].Rows.Count; i++)
                    {
                        DataRow accountSRRow = accountSRDataSet.Tables[0].Rows[i];
                        int accountKey = Converter.CastToInt(accountSRRow["AccountKey"]);

                        // The AccountKey column is matched against a quoted value, and every pager
                        // row with that key receives the route and cycle.
                        DataRow[] rows = pager.DataTable.Select(AccountKey + " = '" + accountKey + "'");

                        foreach (DataRow row in rows)
                        {
                            row[Cycle] = Converter.CastToString(accountSRRow[Cycle]);
                            row[Route] = Converter.CastToString(accountSRRow[Route]);
                        }
                    }
                }
            }

            // Commits the edits written above before the rows are handed to a grid.
            pager.AcceptChanges();

            if (grid != null)
            {
                if (grid is Grid)
                {
                    result += ((Grid)grid).AddData(pager);
                }
                else
                {
                    // For a GridState the rows are added, the pager is marked clean, the state is
                    // refreshed and any selection is cleared, in that order.
                    result += ((GridState)grid).AddData(pager, false, false, false);
                    pager.SetClean();
                    ((GridState)grid).Refresh(true);
                    ((GridState)grid).ClearSelections();
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the eligible-account limit from the Billing configuration. If reading it throws,
        /// the error is logged and the default of 500 is returned.
        /// </summary>
        protected int GetEligibleAccountForSelection() 
        {
            int iMaxLimit = 500;
            Result result = Result.Success;

            try
            {
                BillingConfig config = (BillingConfig)ServerApplication.ConfigContext.GetConfig("Billing");
                iMaxLimit = config.Config.MaximumRecords.EligibleAccounts;
            }
            catch (Exception exception)
            {
                result += new Result(this, 2519999L, ResultSeverity.Error, "System Exception", exception);
            }

            if (!result.IsSuccess)
            {
                ServerApplication.LogEntry(result.Description);
            }

            return iMaxLimit;
        }
    }
}
