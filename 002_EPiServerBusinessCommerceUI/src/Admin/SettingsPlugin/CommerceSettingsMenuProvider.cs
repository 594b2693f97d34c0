/*
 * Builds the admin menu entries for commerce settings: a styled section item and a URL item that
 * opens the settings plug-in page. Both are offered only when the current principal has access to
 * the Admin/SettingsPlugin path.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Web.Routing;
using EPiServer.Core;
using EPiServer.Shell.Navigation;
using EPiServer.Security;

namespace EPiServer.Business.Commerce.UI.Admin.SettingsPlugin
{
    [Export(typeof(IMenuProvider))]
    public class CommerceSettingsMenuProvider : IMenuProvider
    {
        /// <summary>
        /// Checked again on every read, so it reflects whoever is the current principal at that
        /// moment.
        /// </summary>
        private bool HasAccessToCommerceSetting
        {
            get
            {
                return PrincipalInfo.Current.HasPathAccess("Admin/SettingsPlugin");
            }
        }
        public IEnumerable<MenuItem> GetMenuItems()
        {
            var localMenuItem = new SectionMenuItem(LanguageManager.Instance.Translate("/Commerce/Admin/Settings/LocalNavigationTitle"), "/global/user/LocalCommerceSettingsMenu/MainMenu")
            {
                SortIndex = 1,
                IsStyled = true,
                IsAvailable = (RequestContext request) => this.HasAccessToCommerceSetting
            };


            var settingsMenuItem = new UrlMenuItem(LanguageManager.Instance.Translate("/Commerce/Admin/Settings/GeneralSetting"),
               "/global/user/LocalCommerceSettingsMenu/MainMenu/Settings",
               "/Admin/SettingsPlugin/CommerceSettingsPlugIn.aspx")
            {
                SortIndex = -990,
                IsStyled = true,
                IsAvailable = (RequestContext request) => this.HasAccessToCommerceSetting
            };

            // Access is checked twice. Here a denied user gets an empty array, and each item's
            // IsAvailable callback repeats the check for each request.
            if (!HasAccessToCommerceSetting)
            {
                return new MenuItem[] { };
            }
            return new MenuItem[] { localMenuItem, settingsMenuItem };
        }
    }
}
