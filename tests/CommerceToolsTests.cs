/*
 * Runs the built CatalogImport and SiteImport console tools against a fresh folder and checks
 * their printed output. It then loads the EcfStore.xml they write as a DataSet and checks its
 * rows. Ids and flags from that file are read and compared as strings, for example "false" for
 * IsActive and string casts for CatalogNodeId. A separate test copies the import tool with another
 * application name to show that two applications in one store stay apart.
 */
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
	public class CommerceToolsTests
	{
		/// <summary>
		/// One active catalog with clothes holding shoes, and entry boot placed in both nodes,
		/// which gives two node-entry relations. A second catalog, Archive, is inactive and empty.
		/// </summary>
		const string Everything = @"<Catalogs><Catalog Name=""Everything"" StartDate=""2000-01-01T00:00:00"">
<Node Code=""clothes"" Name=""Clothes""><Node Code=""shoes"" Name=""Shoes"" /></Node>
<Entry Code=""boot"" Name=""Boot"" Nodes=""shoes clothes"" /></Catalog>
<Catalog Name=""Archive"" IsActive=""false"" /></Catalogs>";

		static readonly string CatalogImport = Path.Combine(Tools.BinOf("001_CatalogImport"), "CatalogImport.exe");

		/// <summary>
		/// DataTable.Select with an empty filter returns every row of the table.
		/// </summary>
		static DataRow[] Rows(DataSet store, string table, string filter = "")
		{
			return store.Tables[table].Select(filter);
		}

		[Fact]
		public void CatalogImportFillsTheStore()
		{
			string dir = Tools.NewFolder();
			string output = Tools.Run(CatalogImport, dir, Tools.CatalogZip(dir, "a", Everything));

			Assert.Contains("Successfully imported", output);
			DataSet store = Tools.Store(Path.Combine(dir, "EcfStore.xml"));
			Assert.Equal("eCommerceFramework", Rows(store, "Application")[0]["Name"]);
			Assert.Equal(new[] { "Everything", "Archive" }, Rows(store, "Catalog").Select(r => r["Name"]).ToArray());
			Assert.Equal("false", Rows(store, "Catalog", "Name = 'Archive'")[0]["IsActive"]);
			// The nested Node becomes a ParentNodeId link: shoes must point at the id of clothes.
			string clothes = (string)Rows(store, "CatalogNode", "Code = 'clothes'")[0]["CatalogNodeId"];
			Assert.Equal(clothes, Rows(store, "CatalogNode", "Code = 'shoes'")[0]["ParentNodeId"]);
			Assert.Equal(2, Rows(store, "NodeEntryRelation").Length);
		}

		[Fact]
		public void ToolsPrintUsageOrFailOnBadInput()
		{
			string dir = Tools.NewFolder();
			File.WriteAllText(Path.Combine(dir, "x.txt"), "x");
			// Zips a folder that holds only x.txt into the temp folder. The package therefore has
			// no Catalog.xml, and the third call expects the error to name that file.
			System.IO.Compression.ZipFile.CreateFromDirectory(dir, Path.Combine(Path.GetTempPath(), Path.GetFileName(dir) + ".zip"));

			// Only the folder argument, with no package, makes both tools print their usage text.
			Assert.Contains("Need proper parameters to import a catalog", Tools.Run(CatalogImport, dir));
			Assert.Contains("Need proper parameters to import a site", Tools.Run(Path.Combine(Tools.BinOf("006_SiteImport"), "SiteImport.exe"), dir));
			Assert.Contains("Catalog.xml", Tools.Run(CatalogImport, dir, Path.Combine(Path.GetTempPath(), Path.GetFileName(dir) + ".zip")));
		}

		[Fact]
		public void ImportUpdatesByCodeAndKeepsApplicationsApart()
		{
			string dir = Tools.NewFolder();
			string first = Tools.CatalogZip(dir, "a", Everything);
			Tools.Run(CatalogImport, dir, first);
			// Entry boot is matched by code. It becomes Boot two with a single relation, to acme,
			// in place of its earlier two.
			Tools.Run(CatalogImport, dir, Tools.CatalogZip(dir, "b", @"<Catalogs><Catalog Name=""Brands""><Node Code=""acme"" Name=""Acme"" />
<Entry Code=""boot"" Name=""Boot two"" Nodes=""acme"" /></Catalog></Catalogs>"));
			// Importing the first package again renames boot back to Boot. Its relations are
			// replaced rather than added to, so it ends with two, not three.
			Tools.Run(CatalogImport, dir, first);

			// A second application: the same tool with another application name in its config.
			string other = Path.Combine(dir, "other");
			Directory.CreateDirectory(other);
			foreach (string file in Directory.GetFiles(Tools.BinOf("001_CatalogImport")))
				File.Copy(file, Path.Combine(other, Path.GetFileName(file)));
			string config = Path.Combine(other, "CatalogImport.exe.config");
			// The copied tool reads a config in which the application name eCommerceFramework
			// becomes Other, so this import writes rows under a second application.
			File.WriteAllText(config, File.ReadAllText(config).Replace("eCommerceFramework", "Other"));
			Tools.Run(Path.Combine(other, "CatalogImport.exe"), dir, first);

			DataSet store = Tools.Store(Path.Combine(dir, "EcfStore.xml"));
			Assert.Equal(2, Rows(store, "Application").Length);
			Assert.Equal(2, Rows(store, "Catalog", "Name = 'Everything'").Length);
			// The first application has Everything, Archive and Brands, and the second has
			// Everything and Archive, giving 3 + 2 = 5.
			Assert.Equal(5, Rows(store, "Catalog").Length);
			Assert.Equal(new[] { "Boot", "Boot" }, Rows(store, "CatalogEntry", "Code = 'boot'").Select(r => r["Name"]).ToArray());
			string[] ids = Rows(store, "CatalogEntry", "Code = 'boot'").Select(r => (string)r["CatalogEntryId"]).ToArray();
			// Each application's boot has exactly the two relations, to shoes and to clothes, from
			// the package imported last.
			Assert.Equal(2, Rows(store, "NodeEntryRelation", "CatalogEntryId = '" + ids[0] + "'").Length);
			Assert.Equal(2, Rows(store, "NodeEntryRelation", "CatalogEntryId = '" + ids[1] + "'").Length);
		}

		[Fact]
		public void SiteImportStoresTheSite()
		{
			string dir = Tools.NewFolder();
			File.WriteAllText(Path.Combine(dir, "site.xml"), @"<Site Name=""Shop"" Description=""Demo"" />");

			Assert.Contains("Successfully imported site definition", Tools.Run(Path.Combine(Tools.BinOf("006_SiteImport"), "SiteImport.exe"), dir, "site.xml"));

			DataSet store = Tools.Store(Path.Combine(dir, "EcfStore.xml"));
			DataRow site = Rows(store, "Site")[0];
			Assert.Equal("Shop", site["Name"]);
			// The imported site is tied to the only application in the store.
			Assert.Equal(Rows(store, "Application")[0]["ApplicationId"], site["ApplicationId"]);
		}
	}
}
