using EPiServer.Core;
using EPiServer.Web.PropertyControls;
using Mediachase.Commerce.Catalog;
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace EPiServer.Business.Commerce.UI.Edit.CatalogNodeBrowser.SpecializedProperties
{
    /// <summary>
    /// Edit control for a catalog node property. It shows the node's name and stores the node's
    /// code.
    /// </summary>
    internal class CatalogNodeBrowserPropertyControl : PropertyStringControl
    {
        /// <summary>
        /// Builds controls only in edit mode. The onclick script is attached after outerDiv joins
        /// Controls, so the ClientIDs passed to the script match the rendered ids.
        /// </summary>
        public override void CreateEditControls()
        {
            // Check if RenderType is Edit
            if (this.RenderType == RenderType.Edit)
            {
                //The code node text box for displaying catalog node name.
                _nodeCodeTextBox.Attributes.Add("type", "text");
                _nodeCodeTextBox.Attributes.Add("class", "episize240");
                // The name box is disabled and read-only so a node can be chosen only through the
                // browse button. A disabled input is not posted back.
                _nodeCodeTextBox.Attributes.Add("disabled", "disabled");
                _nodeCodeTextBox.Attributes.Add("style", "background-color: #DDDDDD;color:gray");
                _nodeCodeTextBox.Attributes.Add("readonly", "readonly");
                _nodeCodeTextBox.Attributes.Add("id", "nodeCodeTextBox");
                _nodeCodeTextBox.Attributes.Add("runat", "server");

                //The text box for storing catalog node code.
                _hiddenTextBox.ID = "hiddenField";
                // Hidden with CSS rather than disabled, so its value is still posted back and can
                // be read by ApplyChanges.
                _hiddenTextBox.Attributes.Add("style", "display:none");
                string nodeCode = (this.PropertyData.Value == null) ? string.Empty : this.PropertyData.Value.ToString();

                //The container holding the text boxes and the browse button.
                HtmlGenericControl outerDiv = new HtmlGenericControl("div");
                outerDiv.Attributes.Add("id", "outerDiv");
                outerDiv.Attributes.Add("runat", "server");
                outerDiv.Controls.Add(_nodeCodeTextBox);
                
                //browse button
                HtmlGenericControl _browseButton = new HtmlGenericControl("input");
                _browseButton.Attributes.Add("type", "button");
                _browseButton.Attributes.Add("id", "browseButton");
                _browseButton.Attributes.Add("class", "epismallbutton");
                _browseButton.Attributes.Add("value","...");
                outerDiv.Controls.Add(_browseButton);
                
                outerDiv.Controls.Add(_hiddenTextBox);

                //Get the catalog node name
                if (!string.IsNullOrEmpty(nodeCode))
                {
                    // The stored value is a node code. The visible box shows the node's name, or
                    // nothing when the node is gone, while the hidden box keeps the code.
                    var node = CatalogContext.Current.GetCatalogNode(nodeCode);
                    string nodeName = node != null ? node.Name : string.Empty;
                    _nodeCodeTextBox.Attributes["value"] = nodeName;
                    _hiddenTextBox.Attributes["value"] = nodeCode;
                }
                else 
                {
                    _nodeCodeTextBox.Attributes["value"] = string.Empty;
                    _hiddenTextBox.Attributes["value"] = string.Empty;
                }

                //Add controls
                Controls.Add(outerDiv);

                //Register the onclick event for the browse button
                _browseButton.Attributes.Add("onclick", "BrowserButtonClick('" + HttpUtility.JavaScriptStringEncode(nodeCode) + "', '" + _nodeCodeTextBox.ClientID + "', '" + _hiddenTextBox.ClientID + "')");
            }
        }

        public override void ApplyChanges()
        {
            // Saves the code from the hidden box, not the displayed name.
            SetValue(_hiddenTextBox.Text);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            //Registers the client script used by the browse button.
            if (!this.Page.ClientScript.IsClientScriptIncludeRegistered(this.GetType(), "CatalogNodeBrowserPropertyControl"))
            {
                // Adds the script defining BrowserButtonClick, which the browse button's onclick
                // calls.
                this.Page.ClientScript.RegisterClientScriptInclude("CatalogNodeBrowserPropertyControl", "/ClientResources/CatalogNodeBrowser/CatalogNodeBrowser.js");
            }
        }

        #region private fields
        private HtmlGenericControl _nodeCodeTextBox = new HtmlGenericControl("input");
        private TextBox _hiddenTextBox = new TextBox();
        #endregion
    }
}
