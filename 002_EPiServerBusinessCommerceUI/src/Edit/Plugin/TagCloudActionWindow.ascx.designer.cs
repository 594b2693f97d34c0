namespace EPiServer.Business.Commerce.UI.Edit.Plugin
{
    public partial class TagCloudActionWindow
    {
        protected global::System.Web.UI.WebControls.TextBox searchBox;

        protected global::EPiServer.UI.WebControls.ToolButton SearchButton;

        protected global::System.Web.UI.UpdateProgress UpdateProgress1;

        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.WebControls.TextBox asyncSearchText;

        protected global::System.Web.UI.WebControls.Button asyncSearchButton;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ErrorSummary;

        protected global::System.Web.UI.WebControls.ValidationSummary ValidationSummary;

        protected global::System.Web.UI.WebControls.GridView tagCloudDataGridView;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl warningMessageSpan;

        protected global::System.Web.UI.WebControls.ImageButton warningImageButton;

        protected global::System.Web.UI.WebControls.Literal warningMessageLiteral;
    }
}
