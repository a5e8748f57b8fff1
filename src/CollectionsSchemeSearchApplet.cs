/*
 * Lookup applet that searches delinquency schemes marked as collections records and shows the
 * results in the popup control named by PageUrl. InitView records any initial text in applet state
 * and starts the base SearchApplet view. InitialLoad later copies that saved code into the popup's
 * scheme edit box and wires the grid's double-click to record selection. PerformSearch builds its
 * filter from the popup's scheme and comments boxes plus two fixed conditions, and hands it to the
 * base search. CleanUpStateSettings clears the saved code before the base cleanup runs.
 */
using System;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.Core.Component;
using Welririx.Core.AccessControl;
using Welririx.Core.Server;
using Welririx.Core.Server.Constants;
using Welririx.Core.Server.Aspects;
using Welririx.Core.Utility;

using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Results;
using Welririx.UI.Web.Serializers;
using Welririx.UI.Web.UserInterface;
using Welririx.UI.Web.Utility;

using Welririx.Search;
using Welririx.Billing;

namespace Welririx.Billing
{
    /// <summary>
    /// Summary description for CollectionsSchemeSearchApplet.
    /// </summary>
    public class CollectionsSchemeSearchApplet : SearchApplet
    {
        /// <summary>
        /// constants
        /// </summary>
        public struct ResultCodesApplet
        {
            public const long NULLGridState = 0;
            public const long FAILEDCreation = 1;
            public const long NULLGrid = 2;
            public const long FAILEDOperation = 3;
            public const long NULLComponent = 4;
        }

        /// <summary>
        /// The grid ID must match the grid declared in the popup control, because InitialLoad and
        /// PerformSearch find it by this name.
        /// </summary>
        private const string m_DelinquencySchemeMoniker        = "Welririx.Billing.DelinquencyScheme";
        private const string m_sProductFamily               = "Billing";
        private const string m_DEFAULTGridName              = "grdDelinquencyScheme";

        // The url of this popup page.
        private const string m_PAGEURL = "CollectionsSchemeSearchPopup.ascx";

        /// <summary>
        /// State key for the initial scheme code, written by InitView, read by InitialLoad and
        /// cleared by CleanUpStateSettings.
        /// </summary>
        private const string m_STATE_SchemeCode             = "CollectionsSchemeCode";

        #region << Properties and Constructor and Implementation >>
        /// <summary>
        /// PageUrl
        /// </summary>
        protected override string PageUrl
        {
            // The popup control's file name is appended to the base page path to form the URL
            // handed to the base InitView.
            get { return this.PagePath + "/" + m_PAGEURL; }
        }

        public CollectionsSchemeSearchApplet() : base()
        {
        }

        /// <summary>
        /// initialize and setting default values
        /// </summary>
        /// <returns></returns>
        protected override Result SetDefaultValues()
        {
            Result result = Result.Success;

            // Results are combined with '+', so base defaults are merged into this applet's result
            // rather than replacing it.
            result = result + base.SetDefaultValues();

            return result;
        }
        #region Method In Applet

        protected override void CleanUpStateSettings()
        {
            // The applet's own key is cleared before the base cleanup, so a later lookup does not
            // start with an old scheme code.
            this.ClearStateValue(m_STATE_SchemeCode);

            base.CleanUpStateSettings();
        }

        /// <summary>
        /// Initialitze this Applet.
        /// If parameter p_sInitialText is not null, SearchApplet will auto perform unique search.
        /// </summary>
        /// <param name="p_sInitialText"></param>
        /// <returns></returns>
        public override Result InitView(object p_sInitialText)
        {
            Result result = Result.Success;

            try
            {
                DefaultTitle = "Collection Scheme Lookup";

                // With initial text, the code is saved for InitialLoad and the second flag passed
                // to the base is true. Without it the flag is false and nothing is saved.
                if (p_sInitialText != null)
                {
                    this.SaveStateValue(m_STATE_SchemeCode, Converter.CastToString(p_sInitialText));
                    result = result + base.InitView(true, true, this.PageUrl);
                }
                else
                {
                    result = result + base.InitView(true, false, this.PageUrl);
                }

            }
            catch
            {
                // Any exception during initialisation replaces the whole accumulated result with a
                // single error result, code 44109.
                result = new Result(44109L, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("TODO"));
            }

            return result;
        }

        /// <summary>
        /// InitialLoad is called to populate page controls once InitView has been called and all required parameters have been saved.
        /// </summary>
        /// <returns></returns>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;

            // The code saved by InitView is read back here. InitView must have run first, or the
            // box stays empty.
            object oSchemeCode = this.GetStateValue(m_STATE_SchemeCode);
            string strSchemeCode = NullDefault.StringDefault;
            // A missing saved code only means the lookup opened without initial text.
            if (oSchemeCode != null)
            {
                strSchemeCode = Converter.CastToString(oSchemeCode);
                // The edit box is found by the same ID that PerformSearch reads, so both depend on
                // the popup's naming.
                EditBox ebScheme = (EditBox)this.FindControl("SearchEdit_ebScheme");
                if (ebScheme != null)
                {
                    ebScheme.Text = strSchemeCode;
                }
                else
                {
                    // A missing edit box is reported but does not stop the grid setup below.
                    result = result + new Result(this, 2, ResultSeverity.Error, "Could not able to find Scheme Code edit box in InitialLoad().");
                }
            }


            Grid gridControl = (Grid)this.FindControl(m_DEFAULTGridName);

            if (gridControl != null)
            {
                // Double-clicking a row fires the SelectRecord rule, and the selected row is sent
                // with it.
                gridControl.OnDoubleClickRuleId = "SelectRecord";
                gridControl.SendSelectedRow     = true;
            }
            else
            {
                result = result + new Result(this, 2, ResultSeverity.Error, "Could not able to find Grid in InitialLoad().");
            }

            // The base InitialLoad runs last, after the edit box text and grid settings are in
            // place.
            result = result + base.InitialLoad();

            return result;
        }


        /// <summary>
        /// PerformSearch
        /// </summary>
        /// <param name="p_dbWhere"></param>
        /// <returns></returns>
        protected override Result PerformSearch(Welririx.Core.Data.DBOperativeCollection p_dbWhere, bool p_bSubstitute)
        {
            Result result = Result.Success;

            // The filter is built fresh from the popup's edit boxes. Each box adds a LIKE
            // condition only when it holds text.
            DBOperativeCollection dbOperativeCollection = new DBOperativeCollection();

            string sCode = Converter.CastToString(GetControlValueContaining("SearchEdit_ebScheme"));
            if (sCode.Length > 0)
            {
                dbOperativeCollection.Add(new IDOperativeByCommonID(m_sProductFamily, "DelinquencyScheme.Code", ComparisonOperator.Like, sCode));
            }

            string sComments = Converter.CastToString(GetControlValueContaining("SearchEdit_ebComments"));
            if (sComments.Length > 0)
            {
                dbOperativeCollection.Add(new IDOperativeByCommonID(m_sProductFamily, "DelinquencyScheme.Comments", ComparisonOperator.Like, sComments));
            }

            // These two conditions are always added: only schemes whose group setup is flagged as
            // a collections record (Y), excluding the scheme coded Liens. With both boxes empty,
            // the search lists every such scheme except Liens.
            dbOperativeCollection.Add(new IDOperativeByCommonID(m_sProductFamily, "DelinquencyScheme.Group.DelinquencySetup.IsCollectionsRecord", ComparisonOperator.Equal, "Y"));
            dbOperativeCollection.Add(new IDOperativeByCommonID(m_sProductFamily, "DelinquencyScheme.Code", ComparisonOperator.NotEqual, "Liens"));

            // The base search receives false for the substitute flag whatever the caller passed.
            result = result + base.PerformSearch(dbOperativeCollection, false);

            // A failure with code 6006 is not passed back to the caller. The result is reset to
            // success and the grid's rows are cleared, so no earlier results stay on screen. Any
            // other failure is returned as is.
            if (!result.IsSuccess && result.Code == 6006L)
            {
                result = Result.Success;
                GridState gridResult = (GridState)this.GetControlValueContaining(m_DEFAULTGridName);
                if (gridResult != null)
                {
                    result = result + gridResult.ClearData();
                }
            }

            return result;
        }
        #endregion

        #endregion

    }
}
