namespace EPiServer.Business.Commerce.UI.Admin.SitePlugin
{
    public partial class CommerceManager
    {
        protected global::EPiServer.Shell.Web.UI.WebControls.ShellMenu CommerceManagerShellMenu;
    }
}
