using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core;

using System.Resources;

namespace Welririx.Billing
{
    /// <summary>
    /// Collections info viewer page.
    /// </summary>
    public partial class CollectionsInfoViewer : InfoViewerPage    
    {
        // Page load
        protected void Page_Load(object sender, EventArgs e)
        {

        }

    }

}
