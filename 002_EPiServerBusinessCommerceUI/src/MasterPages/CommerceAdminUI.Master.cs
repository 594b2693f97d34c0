using EPiServer.UI.Admin.MasterPages;
using EPiServer.Web.PageExtensions;
using System.Web.UI.HtmlControls;

namespace EPiServer.Business.Commerce.UI.MasterPages
{
    /// <summary>
    /// The master page for all admin mode pages
    /// </summary>
    public partial class CommerceAdminUI : EPiServerUI
    {
    }
}
