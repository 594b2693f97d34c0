/*
 * Drives the catalog node browser page and the edit page's node property through a WebHost. The
 * host's store is filled first by running the built CatalogImport and SiteImport tools. The
 * browser test expands and selects tree nodes by posting back tree events. It checks that only
 * active, unexpired catalogs and nodes appear, that children appear only after their parent is
 * expanded, and that a selection fills the name and code fields. The property test saves a code,
 * then reloads the page to find the node name and the code escaped inside a script call.
 */
using System.Collections.Specialized;
using System.IO;
using Xunit;

namespace Tests
{
	public class CatalogNodeBrowserTests
	{
		const string Browser = "/Edit/CatalogNodeBrowser/CatalogNodeBrowser.aspx";
		/// <summary>
		/// UniqueID of the tree control. It is passed to PostBack as the event target.
		/// </summary>
		const string Tree = "ctl00$MainRegion$catalogTree";

		static WebHost HostWithCatalogs()
		{
			var host = new WebHost();
			// Everything holds clothes, which holds shoes, and an inactive node old. Archive is
			// inactive and Expired has an end date in the past, so the browser must leave out both
			// of them.
			Tools.Run(Path.Combine(Tools.BinOf("001_CatalogImport"), "CatalogImport.exe"), host.Store, Tools.CatalogZip(host.Store, "c", @"<Catalogs>
<Catalog Name=""Everything""><Node Code=""clothes"" Name=""Clothes""><Node Code=""shoes"" Name=""Shoes"" /></Node><Node Code=""old"" Name=""Old"" IsActive=""false"" /></Catalog>
<Catalog Name=""Archive"" IsActive=""false"" /><Catalog Name=""Expired"" EndDate=""2001-01-01T00:00:00"" /></Catalogs>"));
			// The site is imported into the same store folder after the catalogs. The catalog
			// reads in CatalogContext find catalogs through the current application's Site row.
			File.WriteAllText(Path.Combine(host.Store, "site.xml"), "<Site Name=\"Shop\" />");
			Tools.Run(Path.Combine(Tools.BinOf("006_SiteImport"), "SiteImport.exe"), host.Store, "site.xml");
			return host.Start();
		}

		static string Field(string page, string name)
		{
			// Returns the value attribute of the MainRegion input with that name. When nothing
			// matches, Groups[1].Value of the failed match is an empty string.
			return System.Text.RegularExpressions.Regex.Match(page, "name=\"ctl00\\$MainRegion\\$" + name + "\" value=\"([^\"]*)\"").Groups[1].Value;
		}

		[Fact]
		public void BrowsesActiveCatalogsAndNodesOnDemandAndHandsBackTheCode()
		{
			using (WebHost host = HostWithCatalogs())
			{
				string page = host.Get(Browser);
				Assert.Contains(">Everything</a>", page);
				Assert.DoesNotContain("Archive", page);
				Assert.DoesNotContain("Expired", page);

				// After the catalog is expanded, only its active direct child Clothes is listed.
				// Shoes, one level deeper, is still absent, so the tree loads one level per
				// expansion.
				page = host.PostBack(Browser, page, new NameValueCollection(), Tree, "ec|0_0");
				Assert.Contains(">Clothes</a>", page);
				Assert.DoesNotContain(">Old</a>", page);
				Assert.DoesNotContain(">Shoes</a>", page);

				// Expanding Clothes now brings in its child Shoes.
				page = host.PostBack(Browser, page, new NameValueCollection(), Tree, "ec|0_0_0");
				Assert.Contains(">Shoes</a>", page);

				// Selecting Shoes writes its display name and its code into two separate fields.
				page = host.PostBack(Browser, page, new NameValueCollection(), Tree, "sel|0_0_0_0");
				Assert.Equal("Shoes", Field(page, "nameField"));
				Assert.Equal("shoes", Field(page, "codeField"));

				// Selecting the catalog row itself fills the name field and leaves the code field
				// empty.
				page = host.PostBack(Browser, page, new NameValueCollection(), Tree, "sel|0_0");
				Assert.Equal("Everything", Field(page, "nameField"));
				Assert.Equal("", Field(page, "codeField"));
			}
		}

		[Fact]
		public void PropertySavesTheCodeAndShowsTheNodeName()
		{
			using (WebHost host = HostWithCatalogs())
			{
				string page = host.Get("/UI/Edit/Default.aspx");
				Assert.Contains("BrowserButtonClick(", page);
				Assert.Contains("/ClientResources/CatalogNodeBrowser/CatalogNodeBrowser.js", page);

				// The post fills hiddenField directly and presses SaveButton, so no browser script
				// runs. The page echoes the stored code.
				page = host.PostBack("/UI/Edit/Default.aspx", page, new NameValueCollection { { "hiddenField", "shoes" }, { "SaveButton", "Save" } });
				Assert.Contains("Stored value: shoes", page);

				page = host.Get("/UI/Edit/Default.aspx");
				// On a fresh GET the name box shows the node name looked up from the stored code.
				// The code in the script call appears between HTML-encoded apostrophes.
				Assert.Contains("value=\"Shoes\"", page);
				Assert.Contains("BrowserButtonClick(&#39;shoes&#39;", page);

				// A code whose node is gone shows no name, and its quote stays inside the script string.
				host.PostBack("/UI/Edit/Default.aspx", page, new NameValueCollection { { "hiddenField", "o'neill" }, { "SaveButton", "Save" } });
				page = host.Get("/UI/Edit/Default.aspx");
				Assert.Contains("readonly=\"readonly\" id=\"nodeCodeTextBox\" runat=\"server\" value=\"\"", page);
				Assert.Contains("BrowserButtonClick(&#39;o\\u0027neill&#39;", page);
				// The script file must define the function that the page calls, with the same
				// three parameters.
				Assert.Contains("function BrowserButtonClick(nodeCode, nameBoxId, codeBoxId)", host.Get("/ClientResources/CatalogNodeBrowser/CatalogNodeBrowser.js"));
			}
		}
	}
}
