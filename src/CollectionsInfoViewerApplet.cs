/*
 * Drives a popup window that shows one collections record and lets its resolution be saved.
 * InitView stores the record key in applet state and opens the page. InitialLoad reads that key
 * back and loads the Collections component that SetDefaultValues registered in CompList. It then
 * sets whether the three resolution boxes are editable and required, a step that next and previous
 * navigation repeat. Saving compares the resolver and resolved date with the newest delinquency
 * history entry to choose between a plain update and one that also writes history. A status lookup
 * popup fills the status box.
 */
using System;
using System.Resources;

using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Data.Derived;
using Welririx.Resources;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.ListSearchControl;
using Welririx.Security;

namespace Welririx.Billing
{
    /// <summary>
    /// Description:  This applet shows Collections infoviewer
    /// </summary>
    public class CollectionsInfoViewerApplet : InfoViewerApplet
    {
        /// <summary>
        /// Because it is nested in this class, this struct hides the namespace-level
        /// ResultCodesApplet for code here. So in this applet's results FAILEDOperation is 0 and
        /// NULLComponent is the constant 1.
        /// </summary>
        public struct ResultCodesApplet
        {
            public const long FAILEDOperation = 0;
            public const long NULLComponent = 1;
            public const long NOTFOUNDControl = 2;
            public const long FAILEDLoad = 3;
            public const long UNABLETOREADResourceFile = 4;
        }

        #region Private Constants
        //DO NOT LOCALIZE!!!
        private const string m_PAGE = "CollectionsInfoViewer.aspx";
        /// <summary>
        /// Used both as the CompList ID of the Collections component and as the name passed to
        /// InitInfoViewer.
        /// </summary>
        private const string m_COLLECTIONS = "Collections";
        private const string m_COLLECTIONSMoniker = "Welririx.Billing.Collections";
        private const string m_DELINQUENCYHISTORYCollMoniker = "Welririx.Billing.DelinquencyHistoryCollection";
        private const string m_DELINQUENCYHISTORYMoniker = "Welririx.Billing.DelinquencyHistory";
        /// <summary>
        /// Passed to OpenWindow in InitView, width first and then height.
        /// </summary>
        private const int m_HEIGHT = 630;
        private const int m_WIDTH = 605;
        /// <summary>
        /// These IDs match the resolution edit boxes declared on the CollectionsInfoViewer page.
        /// </summary>
        private const string m_EditBoxResolution = "ebResolution";
        private const string m_EditBoxResolvedBy = "ebResolvedBy";
        private const string m_EditBoxResolveDate = "ebResolveDate";
        private const string m_ButtonSave = "btnSave";
        #endregion // Private Constants

        #region Applet States and Values
        //State keys
        private const string m_STATE_CollectionsKey = "CollectionsKey";
        #endregion // Applet States and Values


        protected override string PageUrl
        {
            get
            {
                return PagePath + "/" + m_PAGE;
            }
        }

        #region Public Methods

        // Constructor
        public CollectionsInfoViewerApplet()
            : base()
        {
        }

        /// <summary>
        /// Registers a new Collections component under m_COLLECTIONS. If the component cannot be
        /// created, nothing is registered and InitialLoad later reports NULLComponent.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;
            result += base.SetDefaultValues();
            ICollections objCollections = this.NewComponent(m_COLLECTIONSMoniker, CurrentUser) as ICollections;
            if (objCollections != null)
            {
                this.CompList.Add(objCollections, m_COLLECTIONS);
            }            
            return result;
        }

        /// <summary>
        /// Clears the stored record key before running the base cleanup.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            this.ClearStateValue(m_STATE_CollectionsKey);
            base.CleanUpStateSettings();
        }

        /// <summary>
        /// Opens Collections infoviewer based on the request parameters
        /// </summary>
        public Result InitView(object p_objCollectionsKey, string zoomColumn)
        {
            // The zoom column is stored even when InitView fails.
            Result result = InitView(p_objCollectionsKey);
            // Add last zoom column in state so that it can be received to generate CorrID
            SaveStateValue("LastZoomColumn", zoomColumn);
            return result;
        }

        /// <summary>
        /// Opens Collections infoviewer based on the request parameters
        /// </summary>
        public override Result InitView(object p_objCollectionsKey)
        {
            Result result = Result.Success;

            // The key is saved and the window is opened only when the base viewer accepts the key,
            // so a failed init opens nothing.
            result += base.InitInfoViewer(p_objCollectionsKey, m_COLLECTIONS);

            if (result.IsSuccess)
            {
                this.SaveStateValue(m_STATE_CollectionsKey, p_objCollectionsKey);
                result += base.OpenWindow(this.PageUrl, m_WIDTH, m_HEIGHT);
            }

            return result;
        }
        
        /// <summary>
        /// Populates the structure with values for this InfoViewer
        /// </summary>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            result += base.InitialLoad();

            if (result.IsSuccess)
            {
                ICollections objCollections = this.CompList.GetByID(m_COLLECTIONS) as ICollections;

                if (objCollections != null)
                {
                    // The key comes back from state, is turned into text and is then cast to int
                    // before the load.
                    int iCollKey = Converter.CastToInt(this.GetStateValue(m_STATE_CollectionsKey).ToString());

                    objCollections.CollectionsKey = iCollKey;
                    result += objCollections.LoadByKey();

                    // Resolution rules are applied only after the record has loaded successfully,
                    // because they read its values.
                    if (result.IsSuccess)
                    {
                        result += SetResolutionEditing();
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "NULL Collections object found in InitialLoad().");
                }
            }

            return result;
        }

        /// <summary>
        /// If any of the resolver, the trimmed resolution code or the resolved date is set, all
        /// three boxes become editable and required together. For example, a record with only a
        /// resolved date makes the resolver and resolution required too. With none set, no box is
        /// editable or required.
        /// </summary>
        private Result SetResolutionEditing()
        {
            Result result = Result.Success;

            ICollections objCollections = this.CompList.GetByID(m_COLLECTIONS) as ICollections;

            // If any one of the items is present enable resolution editing
            bool isResolutionSet = ((!string.IsNullOrEmpty(objCollections.ResolvedBy.ToString()))
                || (!string.IsNullOrEmpty(objCollections.Resolution.Code.Trim()))
                || objCollections.ResolvedDateTime != NullDefault.DateTimeDefault);

            // None is set - set default - don't enable edits
            if (!isResolutionSet)
            {
                result += Page.AddCommand(new CmdSetControlAttribute(m_EditBoxResolution, "DisabledCanEdit", false));
                result += Page.AddCommand(new CmdSetControlAttribute(m_EditBoxResolvedBy, "DisabledCanEdit", false));
                result += Page.AddCommand(new CmdSetControlAttribute(m_EditBoxResolveDate, "DisabledCanEdit", false));

                result += Page.AddCommand(new CmdSetControlAttribute(m_EditBoxResolution, "Required", false));
                result += Page.AddCommand(new CmdSetControlAttribute(m_EditBoxResolvedBy, "Required", false));
                result += Page.AddCommand(new CmdSetControlAttribute(m_EditBoxResolveDate, "Required", false));
            }
            else
            {
                result += Page.AddCommand(new CmdSetControlAttribute(m_EditBoxResolution, "DisabledCanEdit", true));
                result += Page.AddCommand(new CmdSetControlAttribute(m_EditBoxResolvedBy, "DisabledCanEdit", true));
                result += Page.AddCommand(new CmdSetControlAttribute(m_EditBoxResolveDate, "DisabledCanEdit", true));

                result += Page.AddCommand(new CmdSetControlAttribute(m_EditBoxResolution, "Required", true));
                result += Page.AddCommand(new CmdSetControlAttribute(m_EditBoxResolvedBy, "Required", true));
                result += Page.AddCommand(new CmdSetControlAttribute(m_EditBoxResolveDate, "Required", true));
            }

            return result;
        }

        /// <summary>
        /// The base class moves to the neighbouring record. The resolution rules are reapplied only
        /// if that move succeeded, since the new record may differ.
        /// </summary>
        public override Result InfoNextButtonClicked(object p_TransactionNumber, bool p_bWindowClosed)
        {
            Result result = Result.Success;
            result += base.InfoNextButtonClicked(p_TransactionNumber, p_bWindowClosed);
            if (result.IsSuccess)
            {
                result += SetResolutionEditing();
            }
            return result;
        }

        /// <summary>
        /// Mirrors the next-button handler for the previous record.
        /// </summary>
        public override Result InfoPreviousButtonClicked(object p_TransactionNumber, bool p_bWindowClosed)
        {
            Result result = Result.Success;
            result += base.InfoPreviousButtonClicked(p_TransactionNumber, p_bWindowClosed);
            if (result.IsSuccess)
            {
                result += SetResolutionEditing();
            }
            return result;
        }

        public Result OnClickSaveCollections()
        {
            Result result = Result.Success;

            // Get Collections
            ICollections objCollections = this.CompList.GetByID(m_COLLECTIONS) as ICollections;
            if (objCollections != null)
            {
                IDelinquencyHistory objDelinquencyHis;

                // Loaded last entry of Collection history to load the new entry.
                result += LoadAccountLatestCollectionHistoryByCollectionKey(objCollections.CollectionsKey, out objDelinquencyHis);
                // The check compares both the employee ID and the resolved date. If either
                // differs, the new values are copied onto the history entry and both are written
                // through UpdateCollections. When there is no prior history, the comparison is
                // made against the new entry. A failed history load adds FAILEDLoad together with
                // the key.
                if (result.IsSuccess)
                {
                    // Check whether the resolved by and resolved date match the latest history entry
                    bool isUnchanged = (objDelinquencyHis.ResolvedBy.EmployeeID.Equals(objCollections.ResolvedBy.EmployeeID)
                        && (objDelinquencyHis.ResolvedDate.Equals(objCollections.ResolvedDateTime)));

                    // Unchanged - update the collection only
                    if (isUnchanged)
                    {
                        result += objCollections.Update();
                    }
                    else
                    {
                        objDelinquencyHis.ResolvedBy.EmployeeID = objCollections.ResolvedBy.EmployeeID;
                        objDelinquencyHis.ResolvedDate = objCollections.ResolvedDateTime;

                        result += objCollections.UpdateCollections(objDelinquencyHis);
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error, "Failed to load the DelinquencyHistory records for the CollectionsKey=" + objCollections.CollectionsKey);
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "NULL Collections object found in OnClickSaveCollections().");
            }

            return result;
        }

        public Result OnClickShowCollectionStatusPopup()
        {
            Result result = Result.Success;

            // Opens a search over CollectionsStatus records keyed by CollectionsStatus.Code, and
            // OnCollectionStatusPopupClosed receives the outcome.
            result += this.OpenGenericSearchWindow(this.OnCollectionStatusPopupClosed, true, true, "Welririx.Billing.CollectionsStatus", "CollectionsStatus.Code");

            return result;
        }

        /// <summary>
        /// Expects the search's GridState as the first argument and copies the first cell of the
        /// first selected row into ebCollectionsStatus. With no arguments or no selection, the box
        /// is left as it is.
        /// </summary>
        public Result OnCollectionStatusPopupClosed(params object[] objParam)
        {
            Result result = Result.Success;

            if (objParam != null && objParam.Length > 0)
            {
                GridState state = objParam[0] as GridState;

                if (state.SelectedRows.Count > 0)
                {
                    result += this.SetControlValueContaining("ebCollectionsStatus", state.SelectedRows[0].Cells[0].Value);
                }
            }

            return result;
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Loads every history entry for the case, newest first by AddedDateTime, and copies entry
        /// 0, when there is one, into a new component.
        /// </summary>
        private Result LoadAccountLatestCollectionHistoryByCollectionKey(int iCollectionsKey, out IDelinquencyHistory objDelinquencyHis)
        {
            Result result = Result.Success;

            // The new history component is created before the collection is queried, so the out
            // value is assigned on every path, including when the collection cannot be created.
            objDelinquencyHis = this.NewComponent(m_DELINQUENCYHISTORYMoniker, CurrentUser) as IDelinquencyHistory;

            IDelinquencyHistoryCollection objDHC = this.NewComponent(m_DELINQUENCYHISTORYCollMoniker, CurrentUser) as IDelinquencyHistoryCollection;

            if (objDHC != null)
            {
                // filter to check CollectionsKey
                DBOperativeCollection whereCol = new DBOperativeCollection();
                // Keeps only entries whose Collections column equals the given key. Sorting by
                // descending AddedDateTime puts the newest entry at index 0.
                whereCol.Add(new IDOperativeByCommonID("Billing", "DelinquencyHistory.Collections", ComparisonOperator.Equal, iCollectionsKey));

                // sort AddedDateTime
                DBOperativeCollection orderCol = new DBOperativeCollection();
                orderCol.Add(new IDOperativeByCommonID("Billing", "DelinquencyHistory.AddedDateTime", OrderByDirection.Descending));

                result += objDHC.Load(null, whereCol, orderCol);

                // A case without history keeps the new, empty entry.
                if (result.IsSuccess && !result.IsNoDataFound)
                {
                    objDelinquencyHis.CopyFrom(objDHC[0]);
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Failed to instantiate the IDelinquencyHistoryCollection object in  LoadAccountLatestCollectionHistoryByCollectionKey().");
            }

            return result;
        }

        /// <summary>
        /// Loads the localized text for p_sMessageID and shows it in a box titled "Manage
        /// Collections". If the text cannot be loaded, a FAILEDOperation error (0 here) is added
        /// instead of showing a box.
        /// </summary>
        private Result DisplayMessage(string p_sMessageID)
        {
            Result result = Result.Success;

            string sMessage = NullDefault.StringDefault;

            result += ServerApplication.Strings.LoadLocalString(ref sMessage, this, p_sMessageID);

            if (result.IsSuccess)
            {
                string sTitle = "Manage Collections";

                result += VisualApplet.OpenMessageBox(sTitle, sMessage, this.Page);
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Unable to read resource file in DisplayMessage().");
            }

            return result;
        }

        /// <summary>
        /// Adds a page command that sets the named button's disabled flag to bDisable.
        /// </summary>
        private Result EnableDisableNavigationButton(string strBtnName, bool bDisable)
        {
            Result result = Result.Success;

            result += this.Page.AddCommand(new CmdSetInternalButtonDisabled(strBtnName, bDisable));

            return result;
        }

        #endregion // Private Methods
    }
}
