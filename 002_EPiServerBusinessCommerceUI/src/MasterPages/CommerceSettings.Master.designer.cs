namespace EPiServer.Business.Commerce.UI.MasterPages
{
    public partial class CommerceSettings
    {
        protected global::System.Web.UI.WebControls.ContentPlaceHolder HeaderContent;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder MainContent;
    }
}
