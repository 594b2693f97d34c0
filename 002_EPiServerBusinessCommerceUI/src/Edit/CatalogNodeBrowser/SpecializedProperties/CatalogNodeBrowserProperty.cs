using System;
using System.Web.UI.HtmlControls;
using System.ComponentModel;
using Mediachase.Commerce;
using System.Xml.Serialization;
using EPiServer.Core;
using EPiServer.PlugIn;
using EPiServer.Web;

namespace EPiServer.Business.Commerce.UI.Edit.CatalogNodeBrowser.SpecializedProperties
{
    /// <summary>
    /// Property to store and manage catalog node navigation.
    /// </summary>
    [EPiServer.PlugIn.PageDefinitionTypePlugIn(DisplayName = "Catalog Node Browser", Description = "Catalog Node Browser",
    LanguagePath = "/Commerce/catalogBrowserProperty")]    
    [System.Serializable]
    public class CatalogNodeBrowserProperty : PropertyString
    {
        /// <summary>
        /// Returns the edit control bound to this property, so the control reads the current node
        /// code and writes the chosen one back.
        /// </summary>
        public override IPropertyControl CreatePropertyControl()
        {
            return new CatalogNodeBrowserPropertyControl { PropertyData = this };
        }
    }
}
