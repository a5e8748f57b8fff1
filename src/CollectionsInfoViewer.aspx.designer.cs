namespace Welririx.Billing
{
    public partial class CollectionsInfoViewer
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm Form2;
        protected global::Welririx.UI.Web.Controls.NavigationBar nbCollectionsInfoViewer;
        protected global::Welririx.UI.Web.Controls.Button btnPrevious;
        protected global::Welririx.UI.Web.Controls.Button btnNext;
        protected global::Welririx.UI.Web.Controls.Button btnPrint;
        protected global::Welririx.UI.Web.Controls.Button btnEdit;
        protected global::Welririx.UI.Web.Controls.Button btnSpacer;
        protected global::Welririx.UI.Web.Controls.Button btnClose;
        protected global::Welririx.UI.Web.Controls.GroupArea gaGeneralInfo;
        protected global::Welririx.UI.Web.Controls.EditBox ebCollectionsStatus;
        protected global::Welririx.UI.Web.Controls.EditBox ebCollectionsDate;
        protected global::Welririx.UI.Web.Controls.EditBox ebCollectionsCreditOfficer;
        protected global::Welririx.UI.Web.Controls.EditBox ebCollectionsAgency;
        protected global::Welririx.UI.Web.Controls.EditBox ebCollectionsManager;
        protected global::Welririx.UI.Web.Controls.EditBox ebInitiatedBy;
        protected global::Welririx.UI.Web.Controls.GroupArea gaResolution;
        protected global::Welririx.UI.Web.Controls.EditBox ebResolution;
        protected global::Welririx.UI.Web.Controls.EditBox ebResolvedBy;
        protected global::Welririx.UI.Web.Controls.EditBox ebResolveDate;
        protected global::Welririx.UI.Web.Controls.GroupArea gaComments;
        protected global::Welririx.UI.Web.Controls.EditBox ebComments;
    }
}
