/*
 * Shows catalogs and their nodes in a TreeView that loads children on demand. The tree's shape and
 * expand state are mirrored in an XmlDocument, which is serialized into session so it survives
 * postbacks. On a first load the root and its catalogs come from one of two sources: the commerce
 * catalog, keeping only active, in-date rows, or the children of the "CatalogPageProvider" page
 * provider's entry point when that provider is registered. The populate, expand and collapse
 * handlers find the matching XML element by value path, change its attributes and save it again.
 * Before rendering, the selected node's name and code are copied into hidden fields.
 */
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.UI;
using EPiServer.UI.WebControls;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using Mediachase.Commerce.Catalog;
using Mediachase.Commerce.Catalog.Dto;
using Mediachase.Commerce.Catalog.Objects;
using System.IO;
using Mediachase.Commerce.Website;
using Mediachase.Commerce;

namespace EPiServer.Business.Commerce.UI.Edit.CatalogNodeBrowser
{
	public class CatalogNodeBrowser : SystemPageBase
	{
		const string	_KeyXml = "EPiServer.Business.Commerce.Sample.Templates.Commerce.Pages.CatalogNodeBrowser::Xml";
		/// <summary>
		/// Prefix for the session key. A catalog id is appended to it to cache that catalog's
		/// filtered node list.
		/// </summary>
		const string	_KeyNodes = "EPiServer.Business.Commerce.Sample.Templates.Commerce.Pages.CatalogNodeBrowser::Nodes";
		/// <summary>
		/// Joins the catalog id and catalog node id in the values of catalog-node tree nodes, for
		/// example "3;17".
		/// </summary>
		const char _Separator = ';';
		/// <summary>
		/// XML model of the tree, rebuilt from session on each request. Its root element also
		/// carries a Depth attribute.
		/// </summary>
		XmlDocument	_xmlDoc = null;

		protected ScriptManager scriptManager;
		protected HtmlGenericControl errorDiv;
		protected UpdateProgress updateProgress;
		protected UpdatePanel updatePanel;
		protected TreeView catalogTree;
		protected HiddenField nameField;
		protected HiddenField codeField;
		protected ToolButton saveChanges;
		protected ToolButton nothingButton;
		protected ToolButton cancelButton;

		protected override void OnPreInit(EventArgs e)
		{
			MasterPageFile = UriSupport.ResolveUrlFromUIBySettings("MasterPages/EPiServerUI.Master");
			base.OnPreInit(e);
		}
	
		/// <summary>
		/// Returns a detached CatalogNode element with Name, Value, Expand and Populate attributes,
		/// where the flags are stored as "true" or "false". The caller appends it, and _xmlDoc must
		/// already exist.
		/// </summary>
		private XmlNode CreateXmlNode( string name, string value, bool expand, bool populateOnDemand )
		{
			XmlNode node = _xmlDoc.CreateNode( XmlNodeType.Element, "CatalogNode", string.Empty );

			XmlAttribute attrName = _xmlDoc.CreateAttribute("Name");
			attrName.Value = name;
			XmlAttribute attrValue = _xmlDoc.CreateAttribute("Value");
			attrValue.Value = value;
			XmlAttribute attrExpand = _xmlDoc.CreateAttribute("Expand");
			attrExpand.Value = expand ? "true" : "false";
			XmlAttribute attrPopulated = _xmlDoc.CreateAttribute("Populate");
			attrPopulated.Value = populateOnDemand ? "true" : "false";

			node.Attributes.Append(attrName);
			node.Attributes.Append(attrValue);
			node.Attributes.Append(attrExpand);
			node.Attributes.Append(attrPopulated);

			return node;
		}

		#region Event Handlers
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad (e);

			//Save the XmlDocument in the session to persist the TreeView model among the page's postbacks.
			string txtXml = Session[_KeyXml] as string;
			if (txtXml != null)
			{
				_xmlDoc = new XmlDocument();
				_xmlDoc.LoadXml(txtXml);
			}

			// Handlers are attached on every request because postback events such as
			// TreeNodePopulate are raised after Load and need them.
			InitTreeView();

			// The model is rebuilt when this is a first request or when nothing was found in
			// session. The root gets Value "0" and Depth 1, so only the catalogs show at first.
			if (!IsPostBack || string.IsNullOrEmpty (txtXml))
			{
				_xmlDoc = new XmlDocument();
				XmlNode rootNode = CreateXmlNode( "Catalogs", "0", true, false );
				XmlAttribute attrDepth = _xmlDoc.CreateAttribute("Depth");	//Keep the depth in the Document ROOT Element.
				attrDepth.Value = "1";
				rootNode.Attributes.Append(attrDepth);
				_xmlDoc.AppendChild(rootNode);

				PageProviderBase pageProvider = DataFactory.Instance.ProviderMap.GetPageProvider("CatalogPageProvider");
				if (pageProvider == null)
				{
					CatalogDto catalogDto = CatalogContext.Current.GetCatalogDto(SiteContext.Current.SiteId);
					if (catalogDto.Catalog.Count > 0)
					{
						catalogDto.Catalog.ToList().ForEach 
							(
							row => 
								{
									if (row.IsActive && row.StartDate <= FrameworkContext.Current.CurrentDateTime && row.EndDate >= FrameworkContext.Current.CurrentDateTime)
									{
										XmlNode childNode = CreateXmlNode( row.Name, row.CatalogId.ToString(), false, true );
										rootNode.AppendChild(childNode);
									}
								}	
							);
					}

				}
				else
				{
					// In provider mode each child's value is its PageLink string, and later
					// handlers parse it back as a PageReference.
					PageDataCollection pages = DataFactory.Instance.GetChildren(pageProvider.EntryPoint);
					pages.ToList().ForEach(
							p =>
							{
								XmlNode childNode = CreateXmlNode(p["NodeName"] as string, p.PageLink.ToString(), false, true);
								rootNode.AppendChild(childNode);
							}
						);
				}
				// Saved now so that later postbacks can restore this model.
				UpdateXml();
			}

			// The tree is cleared and rebuilt from the XML, so nodes added by earlier populate
			// calls come back with their recorded expand state.
			catalogTree.Nodes.Clear();
			CatalogTreeDataBind(_xmlDoc.DocumentElement, null);
		}

		protected override void OnPreRender (EventArgs e)
		{
			// Runs after the postback event handlers, so a selection made in this request is
			// already reflected.
			nameField.Value = GetSelectedName();
			codeField.Value = GetSelectedCode();
			base.OnPreRender (e);
		}
		#endregion

		#region Utility methods
		/// <summary>
		/// Expanded is applied only to elements that already have children, so an element never
		/// populated stays collapsed. Populate "true" makes the TreeView raise TreeNodePopulate
		/// when the node is expanded.
		/// </summary>
		private TreeNode CreateTreeNode( XmlNode xmlNode)
		{
			//Create a new TreeNode
			TreeNode treeNode = new TreeNode(
				xmlNode.Attributes["Name"].Value,
				xmlNode.Attributes["Value"].Value);

			//Set node as expanded if it were expanded before the treenode was removed.
			if (xmlNode.ChildNodes.Count > 0)
				treeNode.Expanded = xmlNode.Attributes["Expand"].Value=="true";
			if (xmlNode.Attributes["Populate"].Value=="true")
				treeNode.PopulateOnDemand = true;
			treeNode.SelectAction = TreeNodeSelectAction.Select;

			return treeNode;
		}

		/// <summary>
		/// Method that binds the given xmlNode and it's child nodes to the given TreeViewNode.
		/// If parentNode is null, xmlNode is added as a new root node in the TreeView, otherwise
		/// treeNode is added as a child node to parentNode.
		/// </summary>
		/// <param name="xmlNode">The XmlNode to bind as a root node</param>
		/// <param name="parentNode">The TreeViewNode to bind xmlNode to</param>
		private void CatalogTreeDataBind(XmlNode xmlNode, TreeNode parentNode)
		{
			//Create a new TreeNode
			TreeNode treeNode = CreateTreeNode (xmlNode);

			//If parentNode is null, this is the root node of the tree, otherwise 
			//add this node to the parent.
			if (parentNode == null)
			{
				catalogTree.Nodes.Add(treeNode);
				// The root's Depth attribute restores the expand depth recorded by the last
				// populate.
				catalogTree.ExpandDepth = Int32.Parse(xmlNode.Attributes["Depth"].Value);
			}
			else
				parentNode.ChildNodes.Add(treeNode);

			//If there exist child nodes to the tag that was just added, add 
			//them as well
			if (xmlNode.ChildNodes.Count > 0)
			{
				foreach(XmlNode childNode in xmlNode.ChildNodes)
				{
					CatalogTreeDataBind(childNode, treeNode);
				}
			}
		}
		#endregion

		#region TreeView event handlers and handler methods for populating,expanding and collapsing
		private void InitTreeView()
		{
			catalogTree.ShowLines = true;
			catalogTree.SelectedNodeStyle.BackColor = System.Drawing.Color.LightGray;
			catalogTree.TreeNodePopulate += new TreeNodeEventHandler(catalogTree_TreeNodePopulate);
			catalogTree.TreeNodeCollapsed += new TreeNodeEventHandler(catalogTree_TreeNodeCollapsed);
			catalogTree.TreeNodeExpanded += new TreeNodeEventHandler(catalogTree_TreeNodeExpanded);
			catalogTree.ExpandDepth = 1;
			catalogTree.NodeStyle.ForeColor = System.Drawing.Color.Black;
		}

		/// <summary>
		/// Must run after any change to _xmlDoc, or the next postback restores the older model from
		/// session.
		/// </summary>
		private void UpdateXml()
		{
			StringWriter sw = new StringWriter();
			_xmlDoc.Save(sw);
			string xml = sw.ToString();

			//Save the XmlDocument in the session to persist the catalogTree model among the page's postbacks.
			Session[_KeyXml] = xml;
		}

		/// <summary>
		/// Populate is set to "false" so the rebuilt node is not loaded again on later requests.
		/// </summary>
		private void catalogTree_TreeNodeExpanded(object sender, TreeNodeEventArgs e)
		{
			XmlNode xmlNode = null; 
			string dataPath = e.Node.ValuePath;
			
			xmlNode = FindXmlNode(_xmlDoc.DocumentElement, dataPath);
			if (xmlNode != null)
			{
				xmlNode.Attributes["Expand"].Value="true";
				xmlNode.Attributes["Populate"].Value="false";
			}
			UpdateXml();
		}

		private void catalogTree_TreeNodeCollapsed(object sender, TreeNodeEventArgs e)
		{
			XmlNode xmlNode = null; 
			string dataPath = e.Node.ValuePath;
			
			xmlNode = FindXmlNode(_xmlDoc.DocumentElement, dataPath);
			if (xmlNode != null)
			{
				xmlNode.Attributes["Expand"].Value="false";
			}
			UpdateXml();
		}

		/// <summary>
		/// Runs only when the node has no children yet. Depth 1 nodes are catalogs whose value is a
		/// catalog id, and deeper nodes have values of the form "catalogId;catalogNodeId".
		/// </summary>
		private void catalogTree_TreeNodePopulate(object sender, TreeNodeEventArgs e)
		{
			XmlNode xmlNode = null; 
			string dataPath = e.Node.ValuePath;
			
			xmlNode = FindXmlNode(_xmlDoc.DocumentElement, dataPath);

			if (e.Node.ChildNodes.Count == 0)
			{
				int catalogId = 0;
				int catalogNodeId = 0;
				PageProviderBase pageProvider = DataFactory.Instance.ProviderMap.GetPageProvider("CatalogPageProvider");
				if (pageProvider == null)
				{
					List<CatalogNode> nodes = new List<CatalogNode>();

					CatalogNodes catalogNodes = null;
					// For a catalog, all of its nodes are fetched once, filtered to active in-date
					// ones and cached under _KeyNodes plus the catalog id. catalogNodeId stays 0
					// here, so only nodes with ParentNodeId 0 become children.
					if (e.Node.Depth == 1)
					{
						catalogNodes = CatalogContext.Current.GetCatalogNodes(Int32.Parse(e.Node.Value));
						if (catalogNodes.CatalogNode != null)
							nodes = catalogNodes.CatalogNode.ToList();
						else
							nodes = new List<CatalogNode>();
						nodes = nodes.Where(
							n =>  n.IsActive && n.StartDate <= FrameworkContext.Current.CurrentDateTime && n.EndDate >= FrameworkContext.Current.CurrentDateTime
						).ToList();

						Session[_KeyNodes + e.Node.Value] = nodes;
					}
					else if (e.Node.Depth > 1)
					{
						catalogId = Int32.Parse(e.Node.Value.Split(_Separator)[0]);
						catalogNodeId = Int32.Parse(e.Node.Value.Split(_Separator)[1]);
						// Deeper levels reuse the catalog's cached list. An InvalidCastException
						// falls back to fetching and filtering directly.
						try
						{
							nodes = (List<CatalogNode>)Session[_KeyNodes + catalogId.ToString()];
						}
						catch (InvalidCastException)
						{
							catalogNodes = CatalogContext.Current.GetCatalogNodes(catalogId, catalogNodeId);
							if (catalogNodes.CatalogNode != null)
								nodes = catalogNodes.CatalogNode.ToList();
							else
								nodes = new List<CatalogNode>();
							nodes = nodes.Where(
								n => n.IsActive && n.StartDate <= FrameworkContext.Current.CurrentDateTime && n.EndDate >= FrameworkContext.Current.CurrentDateTime
							).ToList();
						}
					}

					if (nodes != null && nodes.Count > 0)	//there're subcategories
					{
						// Children are the cached nodes whose parent is this node. Example:
						// expanding "3;17" gives catalogNodeId 17, and a node with ParentNodeId 17
						// and CatalogNodeId 20 is added with value "3;20".
						nodes.Where(node => node.ParentNodeId == catalogNodeId).ToList().ForEach(
							catalogNode =>
							{
								TreeNode subNode = new TreeNode(catalogNode.Name, string.Concat(catalogNode.CatalogId.ToString(), _Separator, catalogNode.CatalogNodeId.ToString()));
								subNode.PopulateOnDemand = true;
								subNode.SelectAction = TreeNodeSelectAction.Select;
								e.Node.ChildNodes.Add(subNode);
								xmlNode.AppendChild(CreateXmlNode(catalogNode.Name, string.Concat(catalogNode.CatalogId.ToString(), _Separator, catalogNode.CatalogNodeId.ToString()), false, true));
							}
						);
						catalogTree.ExpandDepth = e.Node.Depth + 1;
						// Stored on the root so that CatalogTreeDataBind applies the same expand
						// depth when the tree is rebuilt.
						_xmlDoc.DocumentElement.Attributes["Depth"].Value = (e.Node.Depth + 1).ToString();
					}
				}
				else
				{
					PageDataCollection pages = null;
					if (e.Node.Depth >= 1)
					{
						pages = DataFactory.Instance.GetChildren(PageReference.Parse(e.Node.Value));
					}

					if (pages != null && pages.Count > 0)
					{
						pages.ToList().ForEach(
							page =>
							{
								TreeNode subNode = new TreeNode(page["NodeName"] as string, page.PageLink.ToString());
								subNode.PopulateOnDemand = true;
								subNode.SelectAction = TreeNodeSelectAction.Select;
								e.Node.ChildNodes.Add(subNode);
								xmlNode.AppendChild(CreateXmlNode(page["NodeName"] as string, page.PageLink.ToString(), false, true));
							}
						);
						catalogTree.ExpandDepth = e.Node.Depth + 1;
						_xmlDoc.DocumentElement.Attributes["Depth"].Value = (e.Node.Depth + 1).ToString();

					}
				}
				// The element is marked expanded and populated even when no children were found,
				// so it is not loaded again.
				xmlNode.Attributes["Expand"].Value="true";
				xmlNode.Attributes["Populate"].Value="false";
				e.Node.PopulateOnDemand = false;
				UpdateXml();
			}
		}

		/// <summary>
		/// Depth-first search for the element whose ancestor Value attributes, joined from the root
		/// with "/", equal dataPath. For example, root "0", catalog "3" and node "3;17" give
		/// "0/3/3;17". Returns null when nothing matches.
		/// </summary>
		private XmlNode FindXmlNode(XmlNode node, string dataPath)
		{
			XmlNode retVal = null;

			// Get the real data path.
			if (dataPath.EndsWith(node.Attributes["Value"].Value))
			{
				// Construct the data path of the node.
				string constructedPath = node.Attributes["Value"].Value;
				XmlNode ancestor = node;
				// The walk stops at the document node, which has no Value attribute.
				while (ancestor.ParentNode != null && ancestor.ParentNode.NodeType != XmlNodeType.Document)
				{
					ancestor = ancestor.ParentNode;
					constructedPath = ancestor.Attributes["Value"].Value + "/" + constructedPath;
				}

				if (constructedPath == dataPath) 
					return node;
			}

			if (node.HasChildNodes)
			{
				foreach (XmlNode childNode in node.ChildNodes)
				{
					retVal = FindXmlNode(childNode, dataPath);

					if (retVal != null) 
						break;
				}
			}

			return retVal;
		}		
		#endregion

		#region Selected node accessors
		protected string GetSelectedName()
		{
			if (catalogTree.SelectedNode == null)
				return string.Empty;

			return catalogTree.SelectedNode.Text;
		}
		/// <summary>
		/// Only nodes at depth 2 or more, which are below the catalogs, have a code. Without the
		/// provider, the part after the separator is looked up as a catalog node id. With it, the
		/// code comes from the page's CatalogNode property.
		/// </summary>
		protected string GetSelectedCode()
		{
			if (catalogTree.SelectedNode == null)
				return string.Empty;

			if (catalogTree.SelectedNode.Depth >= 2)
			{
				PageProviderBase pageProvider = DataFactory.Instance.ProviderMap.GetPageProvider("CatalogPageProvider");
				if (pageProvider == null)
				{
					string catalogNodeId = catalogTree.SelectedNode.Value.Split(_Separator)[1];
					return CatalogContext.Current.GetCatalogNode(Int32.Parse(catalogNodeId)).ID;
				}
				else
				{
					PageData page = DataFactory.Instance.GetPage(PageReference.Parse(catalogTree.SelectedNode.Value));
					return page["CatalogNode"] as string;
				}
			}
			return string.Empty;
		}
		#endregion
	}
}
