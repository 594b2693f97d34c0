/*
 * Shows the commerce manager site in a frame inside the shell framework master page. OnInit sets
 * FrameSource to the configured commerce manager link or, when the request has an EntryCode, to a
 * deep link that opens that catalog entry for editing. CreateSearchProductCatalogUrl looks up the
 * entry, its first node relation and that node's catalog, and builds the link from the part of the
 * configured link before "default.aspx".
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Routing;
using EPiServer.Core;
using EPiServer.Security;
using EPiServer.Shell.Navigation;
using EPiServer.Shell.Web.UI.WebControls;
using EPiServer.UI;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Catalog.Managers;
using Mediachase.Commerce.Catalog.Objects;
using Mediachase.Commerce.Catalog.Dto;


namespace EPiServer.Business.Commerce.UI.Admin.SitePlugin
{
    public partial class CommerceManager : SystemPageBase
    {
        /// <summary>
        /// URL for the hosted frame; empty when an EntryCode is given but the configured link has
        /// no "default.aspx".
        /// </summary>
        protected string FrameSource
        {
            get;
            set;
        }

        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            // Set in OnPreInit because the master page can only be changed before initialization.
            this.MasterPageFile = UriSupport.InternalUIUrl + "/MasterPages/Frameworks/Framework.Master";
        }

        protected override void OnInit(EventArgs e)
        {
            // The EntryCode is read from the request's query string, form, cookies or server
            // variables.
            string param = Request["EntryCode"];
            base.OnInit(e);

            //If entryCode is presented, generate link to commerce manager site URL with entry code parameter. If CommerceManager URL is invalid, the frame source is empty; if the entry is not found, use default page link.
            if (!string.IsNullOrEmpty(param))
            {
                this.FrameSource = CreateSearchProductCatalogUrl(param);
                // Both branches select the same shell menu item, the path under which
                // CommerceManagerMenuProvider registers the management console.
                this.CommerceManagerShellMenu.SelectionPath = "/global/Commerce/managementconsole";
            }
            else
            {
                this.FrameSource = SettingFactory.Instance.Setting.CommerceManagerLink;
                this.CommerceManagerShellMenu.SelectionPath = "/global/Commerce/managementconsole";
            }
        }

        private string CreateSearchProductCatalogUrl(string entryCode)
        {
            Entry catalogEntry = this.GetCatalogEntry(entryCode);
            // An unusable link gives an empty frame source even when the entry exists.
            if (!this.IsValidCommerceUrlSetting())
            {
                return string.Empty;
            }

            CatalogRelationDto catalogRelation = this.GetCatalogRelationDtoFromEntryCode(catalogEntry);

            // A missing entry or one not placed under any catalog node falls back to the plain
            // commerce manager link.
            if(null == catalogEntry || !this.IsNodeEntryExist(catalogRelation))
            {
                return SettingFactory.Instance.Setting.CommerceManagerLink;
            }

            return this.GetCommerceSiteUrl(catalogEntry, catalogRelation);
        }

        private Entry GetCatalogEntry(string entryCode)
        {
            return CatalogContext.Current.GetCatalogEntry(entryCode);
        }

        /*Get relation from entry for finding CatalogId and CatalogNodeId*/
        private CatalogRelationDto GetCatalogRelationDtoFromEntryCode(Entry catalogEntry)
        {
            if(catalogEntry != null)
            {
                // Zeros for catalog and node with an empty string leave only the entry ID as the
                // filter, and the NodeEntry response group fills NodeEntryRelation.
                return CatalogContext.Current.GetCatalogRelationDto(0, 0, catalogEntry.CatalogEntryId, string.Empty, new CatalogRelationResponseGroup(CatalogRelationResponseGroup.ResponseGroup.NodeEntry));
            }
            
            return null;
        }

        private bool IsNodeEntryExist(CatalogRelationDto catalogRelation)
        {
            return null != catalogRelation && catalogRelation.NodeEntryRelation.Count > 0;
        }

        private bool IsValidCommerceUrlSetting()
        {
            // Splitting on "default.aspx", case ignored, gives more than one part only when the
            // link contains that text; a link ending in "Default.aspx" splits into its base and an
            // empty string.
            return !string.IsNullOrEmpty(SettingFactory.Instance.Setting.CommerceManagerLink) &&
                   Regex.Split(SettingFactory.Instance.Setting.CommerceManagerLink, "default.aspx", RegexOptions.IgnoreCase).Length > 1;
        }

        private string GetBaseCommerceUrl()
        {
            // Everything before the first "default.aspx", for example the folder part of a link
            // ending in "/cm/Default.aspx", including its trailing slash.
            return Regex.Split(SettingFactory.Instance.Setting.CommerceManagerLink, "default.aspx", RegexOptions.IgnoreCase)[0];
        }

        private string GetCommerceSiteUrl(Entry catalogEntry, CatalogRelationDto catalogRelation)
        {
            // The inner ContentFrame URL, with catalog, node and entry IDs, is URL-encoded twice
            // before it becomes the "right" value in the fragment of the outer default.aspx link.
            return string.Format("{0}default.aspx#right={1}", this.GetBaseCommerceUrl(),
                Server.UrlEncode(Server.UrlEncode(
                    string.Format("{0}ContentFrame.aspx?_a=Catalog&_v=Variation-Edit&catalogid={1}&catalognodeid={2}&catalogentryid={3}", this.GetBaseCommerceUrl(), 
                    this.GetCatalogId(GetCatalogNodeId(catalogRelation)),
                    GetCatalogNodeId(catalogRelation),
                    catalogEntry.CatalogEntryId))));
        }

        private int GetCatalogId(int catalogNodeID)
        {
            // The catalog ID is taken from the node, so it always matches the node used in the
            // link.
            return CatalogContext.Current.GetCatalogNode(catalogNodeID).CatalogId;
        }

        private int GetCatalogNodeId(CatalogRelationDto catalogRelation)
        {
            // Only the first node relation is used when an entry sits under several nodes; callers
            // check that at least one exists.
            return catalogRelation.NodeEntryRelation[0].CatalogNodeId;
        }
    }
}
