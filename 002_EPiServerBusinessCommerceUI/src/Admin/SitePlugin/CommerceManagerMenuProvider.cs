/*
 * Supplies the commerce entries of the shell's global navigation. GetMenuItems builds a commerce
 * section root, a help popup, a management console link to CommerceManager.aspx and a settings
 * link to CommerceSettingsPlugIn.aspx, then returns only those the current user may see, judged by
 * path access to Admin/SitePlugin and Admin/SettingsPlugin.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Web.Routing;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.Shell.Navigation;

namespace EPiServer.Business.Commerce.UI.Admin.SitePlugin
{
    /// <summary>
    /// MEF export, so the shell finds this class as an IMenuProvider during composition.
    /// </summary>
    [Export(typeof(IMenuProvider))]
    public class CommerceManagerMenuProvider : IMenuProvider
    {
        public IEnumerable<MenuItem> GetMenuItems()
        {
            // The section root at "/global/Commerce" is available when either access check passes;
            // the non-short-circuit "|" evaluates both checks.
            var rootMenu = new SectionMenuItem(LanguageManager.Instance.Translate("/Commerce/Admin/CommerceManager/GlobalNavigationTitle"), "/global/Commerce")
            {
                SortIndex = 1,
                IsStyled = true,
                IsAvailable = (request) => this.HasAccessToCommerceManager | this.HasAccessToCommerceSetting
            };

            // Its menu path matches the SelectionPath that CommerceManager.OnInit sets, and its
            // sort index of -990 is the lowest of the three items below the root.
            var managementConsoleMenu = new UrlMenuItem(LanguageManager.Instance.Translate("/Commerce/Admin/CommerceManager/ManagementConsole"), "/global/Commerce/managementconsole", "/Admin/SitePlugin/CommerceManager.aspx")
            {
                SortIndex = -990,
                IsStyled = true,
                IsAvailable = (request) => this.HasAccessToCommerceManager
            };

            var settingsMenu = new UrlMenuItem(LanguageManager.Instance.Translate("/Commerce/Admin/CommerceManager/Setting"), "/global/Commerce/setting", "/Admin/SettingsPlugin/CommerceSettingsPlugIn.aspx")
            {
                SortIndex = 990,
                IsStyled = true,
                IsAvailable = (request) => this.HasAccessToCommerceSetting
            };

            // Uses the same translated title as the root and is available to the same users.
            var helpMenu = new PopupMenuItem(LanguageManager.Instance.Translate("/Commerce/Admin/CommerceManager/GlobalNavigationTitle"), "/global/help/Commerce", "http://webhelp.docsvendor.example/commerce/en/user/default.htm")
            {
                SortIndex = 980,
                IsStyled = true,
                IsAvailable = (request) => this.HasAccessToCommerceManager | this.HasAccessToCommerceSetting
            };

            // Items are filtered here as well as by their IsAvailable delegates; a user with only
            // settings access gets three items: root, help and settings.
            List<MenuItem> ret = new List<MenuItem>();
            if (this.HasAccessToCommerceManager | this.HasAccessToCommerceSetting)
            {
                ret.Add(rootMenu);
                ret.Add(helpMenu);
            }

            if (this.HasAccessToCommerceManager)
            {
                ret.Add(managementConsoleMenu);
            }

            if (this.HasAccessToCommerceSetting)
            {
                ret.Add(settingsMenu);
            }

            return ret.ToArray();
        }

        private bool HasAccessToCommerceManager
        {
            get
            {
                // Checked against the current principal on every read, so each use repeats the
                // access check.
                return EPiServer.Security.PrincipalInfo.Current.HasPathAccess("Admin/SitePlugin");
            }
        }


        private bool HasAccessToCommerceSetting
        {
            get
            {
                // Grants the settings item independently of the management console item.
                return EPiServer.Security.PrincipalInfo.Current.HasPathAccess("Admin/SettingsPlugin");
            }
        }
    }
}
