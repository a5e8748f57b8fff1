/*
 * User control whose markup supplies the search layout, the scheme and comments edit boxes, and
 * the delinquency-scheme grid with its two columns. The scheme search applet loads it as its popup
 * page and finds these controls by ID, so the field names here must stay in step with the IDs that
 * applet uses.
 */
using System;
using System.Web;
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
    /// Summary description for SearchPopup.
    /// </summary>
    public class CollectionsSchemeSearchPopup : System.Web.UI.UserControl
    {
        /// <summary>
        /// The grid field's ID, grdDelinquencyScheme, is the name the search applet uses to find
        /// the grid and its state.
        /// </summary>
        protected Welririx.UI.Web.Controls.SearchGridLayout SearchGridLayout1;
        protected Welririx.UI.Web.Controls.EditBox ebScheme;
        protected Welririx.UI.Web.Controls.EditBox ebComments;
        protected Welririx.UI.Web.Controls.Grid grdDelinquencyScheme;
        protected Welririx.UI.Web.Controls.GridColumn gcScheme;
        protected Welririx.UI.Web.Controls.GridColumn gcComments;

        /// <summary>
        /// Page_Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, System.EventArgs e)
        {
        }

    }
}
