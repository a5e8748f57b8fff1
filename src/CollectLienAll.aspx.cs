/*
 * Code-behind that declares the server controls the page's markup binds to: a form, a header area
 * with scheme and status edit boxes, an area of three radio buttons, a navigation bar and five
 * buttons, with an empty load handler.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Component;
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

namespace Welririx.Billing
{
	/// <summary>
	/// Summary description for CollectLienAll.
	/// </summary>
	public class CollectLienAll : Welririx.UI.Web.Controls.Page
	{
		protected System.Web.UI.HtmlControls.HtmlForm Form2;
		
		/// <summary>
		/// These protected fields bind to markup controls with the same IDs, so renaming a field
		/// without its markup ID breaks that binding.
		/// </summary>
		protected Welririx.UI.Web.Controls.GroupArea gaHeader;
		protected Welririx.UI.Web.Controls.EditBox ebScheme;
		protected Welririx.UI.Web.Controls.EditBox ebStatus;
		protected Welririx.UI.Web.Controls.GroupArea gaRadioButtons;
		protected Welririx.UI.Web.Controls.RadioButton rcSkipAccount;
		protected Welririx.UI.Web.Controls.RadioButton rcIncludeWarnAccount;
		protected Welririx.UI.Web.Controls.RadioButton rcSkipWarnLineItem;
		protected Welririx.UI.Web.Controls.NavigationBar nbCollectLien;
		protected Welririx.UI.Web.Controls.Button btnCollectLien;
		protected Welririx.UI.Web.Controls.Button btnRemove;
		protected Welririx.UI.Web.Controls.Button btnPrint;
		protected Welririx.UI.Web.Controls.Button btnSpacer;
		protected Welririx.UI.Web.Controls.Button btnClose;
		
	
		/// <summary>
		/// Empty handler: the page sets no control values when it loads.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
		}
	}
}
