/*
 * Checks the management console page, which frames the manager link stored in
 * CommerceSettings.xml. HostWithLink imports a one-entry catalog and writes the link before the
 * caller starts the host, and the tests read the frame src and the menu links.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace Tests
{
	public class WebUiTests
	{
		const string Catalog = @"<Catalogs><Catalog Name=""Everything""><Node Code=""shoes"" Name=""Shoes"" />
<Entry Code=""boot"" Name=""Boot"" Nodes=""shoes"" /></Catalog></Catalogs>";

		static WebHost HostWithLink(string link)
		{
			var host = new WebHost();
			Tools.Run(Path.Combine(Tools.BinOf("001_CatalogImport"), "CatalogImport.exe"), host.Store, Tools.CatalogZip(host.Store, "c", Catalog));
			File.WriteAllText(Path.Combine(host.Site, "App_Data", "CommerceSettings.xml"), "<Setting><CommerceManagerLink>" + link + "</CommerceManagerLink></Setting>");
			return host;
		}

		[Fact]
		public void ConsoleFramesTheManagerUnderBothMenus()
		{
			using (WebHost host = HostWithLink("http://manager.local/Apps/default.aspx").Start())
			{
				string page = host.Get("/Admin/SitePlugin/CommerceManager.aspx?EntryCode=boot");
				// A known entry code appends the manager's content-frame URL after '#right=',
				// encoded twice (%253a is an encoded %3a), with the catalog, node and entry ids,
				// all 1 here.
				Assert.Contains("src=\"http://manager.local/Apps/default.aspx#right=http%253a%252f%252fmanager.local%252fApps%252fContentFrame.aspx%253f_a%253dCatalog%2526_v%253dVariation-Edit%2526catalogid%253d1%2526catalognodeid%253d1%2526catalogentryid%253d1\"", page);
				Assert.Contains("class=\"selected\"><a href=\"/Admin/SitePlugin/CommerceManager.aspx\">Management console</a>", page);
				Assert.Contains(">General settings</a>", page);
				Assert.Contains("<a href=\"/Admin/SettingsPlugin/CommerceSettingsPlugIn.aspx\">Settings</a>", page);

				// An unknown entry code, or none, frames the bare link.
				Assert.Contains("src=\"http://manager.local/Apps/default.aspx\"", host.Get("/Admin/SitePlugin/CommerceManager.aspx?EntryCode=nothing"));
				Assert.Contains("src=\"http://manager.local/Apps/default.aspx\"", host.Get("/Admin/SitePlugin/CommerceManager.aspx"));

				string site = host.Get("/Default.aspx");
				Assert.Contains("Commerce &lt;sample&gt; site", site);
				Assert.Contains("href=\"/Admin/SitePlugin/CommerceManager.aspx\"", site);
			}
		}

		[Fact]
		public void DeniedFolderLeavesItsMenuAndLinkWithoutDefaultFramesNothing()
		{
			using (WebHost host = HostWithLink("http://manager.local/Apps/").Start())
			{
				Assert.Contains("Settings", host.Get("/Admin/SitePlugin/CommerceManager.aspx"));
				// The running host starts the application again on the change.
				string rules = Path.Combine(host.Site, "Admin", "SettingsPlugin", "web.config");
				// Switching allow to deny on the settings folder should drop its menu item; the
				// sleep gives the application time to start again.
				File.WriteAllText(rules, File.ReadAllText(rules).Replace("<allow users=\"*\" />", "<deny users=\"*\" />"));
				Thread.Sleep(3000);

				string page = host.Get("/Admin/SitePlugin/CommerceManager.aspx?EntryCode=boot");
				// This link ends in a folder without a default page, so the frame src is empty.
				Assert.Contains("src=\"\"", page);
				Assert.Contains(">Management console</a>", page);
				Assert.DoesNotContain("Settings", page);
			}
		}
	}
}
