/*
 * Declares the controls of a page that shows an account's header fields (account number, scheme,
 * status), a grid of delinquent bill line items, and a navigation bar of buttons. The class holds
 * no logic: its load handler is empty and it attaches no handlers to any control.
 */
using System;

using System.Web.UI.HtmlControls;

using Welririx.UI.Web.Controls;

using Welririx.Billing;

namespace Welririx.Billing
{
    public class CollectLienSpecific : Page
    {
        protected HtmlForm Form2;
        protected GroupArea gaHeader;
        protected EditBox ebAccountNo;
        protected EditBox ebScheme;
        protected EditBox ebStatus;
        protected GroupArea gaLineItems;
        protected Grid grdLineItems;
        /// <summary>
        /// One column field per grid column, running from the line item key through the delinquent
        /// balance to an action column.
        /// </summary>
        protected GridColumn gcLineItemKey;
        protected GridColumn gcBillType;
        protected GridColumn gcBillNumber;
        protected GridColumn gcBillDate;
        protected GridColumn gcLineItemType;
        protected GridColumn gcLineItemNumber;
        protected GridColumn gcDelinquentBalance;
        protected GridColumn gcAction;
        protected NavigationBar nbCollectLienSpecific;
        protected Button btnCollectLien;
        protected Button btnRemove;
        protected Button btnPrev;
        protected Button btnNext;
        protected Button btnPrint;
        protected Button btnSpacer;
        protected Button btnClose;

        /// <summary>
        /// Empty, so this class itself fills no header field or grid row when the page loads.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
