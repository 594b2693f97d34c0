namespace EPiServer.Business.Commerce.UI.MasterPages
{
    /// <summary>
    /// The master page for shell settings pages, nested in the settings master page
    /// </summary>
    public partial class CommerceShellSettings : System.Web.UI.MasterPage
    {
        public CommerceShellSettings() : base()
        {
            // Set in the constructor because MasterPageFile cannot be changed after the page
            // starts initializing.
            MasterPageFile = "~/MasterPages/CommerceSettings.Master";
        }
    }
}
