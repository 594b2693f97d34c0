/*
 * Runs UpdateConfigFiles over a fresh temporary tree per test. Each test writes config files under
 * site, and Run writes UserProperties.xml into the working folder and calls Update with the site
 * folder and a flag. Read then checks single values by XPath. The constructor points the current
 * directory at the new root and Dispose restores it.
 */
using System;
using System.IO;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// Runs UpdateConfigFiles over a temporary tree, with UserProperties.xml in the working folder.
	/// </summary>
	public class UpdateConfigFilesTests : IDisposable
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so the GUID suffix gives each test its own
		/// tree.
		/// </summary>
		readonly string root = Path.Combine(Path.GetTempPath(), "ucf" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Captured before the constructor changes the directory, so Dispose can put it back.
		/// </summary>
		readonly string oldDir = Environment.CurrentDirectory;

		/// <summary>
		/// Holds every section the tool edits, each with "x" as its placeholder value, so a change
		/// shows as a different value; it serves as web.config and as both tool configs.
		/// </summary>
		const string Web = @"<configuration><system.web><customErrors mode=""On"" />
<membership><providers><add name=""m"" connectionStringName=""EcfSqlConnection"" applicationName=""x"" /></providers></membership>
<roleManager><providers><add name=""r"" connectionStringName=""EcfSqlConnection"" applicationName=""x"" /></providers></roleManager></system.web>
<mediachase.license><licenseProvider><providers><add name=""fileProvider"" storagePath=""x"" /></providers></licenseProvider></mediachase.license>
<FrameworkProviders><templateService><providers><add name=""XslTemplateProvider"" applicationName=""x"" templateSource=""x"" /></providers></templateService></FrameworkProviders>
<CommerceFramework><Application defaultApplicationName=""x"" /></CommerceFramework></configuration>";
		const string Conn = @"<connectionStrings><add name=""EcfSqlConnection"" connectionString=""x"" /></connectionStrings>";
		const string Search = @"<Mediachase.Search><Indexers basePath=""x""><add name=""CatalogEntryIndexer"" basePath=""x"" /></Indexers></Mediachase.Search>";

		public UpdateConfigFilesTests()
		{
			Directory.CreateDirectory(root);
			Environment.CurrentDirectory = root;
		}

		public void Dispose()
		{
			Environment.CurrentDirectory = oldDir;
			Directory.Delete(root, true);
		}

		void Write(string relative, string text)
		{
			string path = Path.Combine(root, relative);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
		}

		/// <summary>
		/// SelectSingleNode returns null when nothing matches, so a wrong path fails the test with
		/// an exception.
		/// </summary>
		string Read(string relative, string xpath)
		{
			var doc = new XmlDocument();
			doc.Load(Path.Combine(root, relative));
			return doc.SelectSingleNode(xpath).Value;
		}

		void Run(string flag, string user = "sa")
		{
			// A comment node sits among the elements, and Update must still succeed. Each element
			// maps to a value asserted below; for example, SearchIndexPathUnc "unc" appears only
			// in the UnitTests search config.
			Write("UserProperties.xml", "<Props><!-- c --><DataSource>srv</DataSource><DBMain>Ecf</DBMain><SqlUserId>" + user
				+ "</SqlUserId><SqlUserPassword>pw</SqlUserPassword><ApplicationName>Shop</ApplicationName><StorageBasePath>sb</StorageBasePath>"
				+ "<PublicStorageBasePath>psb</PublicStorageBasePath><SearchIndexPath>idx</SearchIndexPath><SearchIndexPathUnc>unc</SearchIndexPathUnc>"
				+ "<TemplatePath>tpl</TemplatePath><LicenseStoragePath>lic</LicenseStoragePath></Props>");
			// Update takes the site root, then a flag of "true" or "false" that decides whether
			// customErrors is set to Off.
			new UpdateConfigFiles.Program().Update(new[] { Path.Combine(root, "site"), flag });
		}

		[Fact]
		public void UpdateWritesEveryKnownFile()
		{
			Write("site/web.config", Web);
			Write("site/connectionStrings.config", Conn);
			Write("site/baf.config", @"<BusinessFoundationSettings><blobConfiguration><storageProvider><providers><add name=""DiskBlobStorageProvider"" basePath=""x"" /><add name=""PublicDiskBlobStorageProvider"" basePath=""x"" /></providers></storageProvider></blobConfiguration></BusinessFoundationSettings>");
			Write("site/ecf.app.config", @"<Application defaultApplicationName=""x"" />");
			Write("site/tools/CatalogImport.exe.config", Web);
			Write("site/tools/LicenseManager.exe.config", Web);

			Run("true");

			Assert.Equal("Off", Read("site/web.config", "//customErrors/@mode"));
			Assert.Equal("Shop", Read("site/web.config", "//membership//@applicationName"));
			Assert.Equal("Shop", Read("site/web.config", "//roleManager//@applicationName"));
			Assert.Equal("lic", Read("site/web.config", "//add[@name='fileProvider']/@storagePath"));
			Assert.Equal("tpl", Read("site/web.config", "//@templateSource"));
			// Built from DataSource, DBMain, SqlUserId and SqlUserPassword, with ApplicationName
			// appended last.
			Assert.Equal("Data Source=srv;Initial Catalog=Ecf;User ID=sa;Password=pw;Application Name=Shop", Read("site/connectionStrings.config", "//@connectionString"));
			Assert.Equal("sb", Read("site/baf.config", "//add[@name='DiskBlobStorageProvider']/@basePath"));
			Assert.Equal("psb", Read("site/baf.config", "//add[@name='PublicDiskBlobStorageProvider']/@basePath"));
			Assert.Equal("Shop", Read("site/ecf.app.config", "/Application/@defaultApplicationName"));
			Assert.Equal("Shop", Read("site/tools/CatalogImport.exe.config", "//Application/@defaultApplicationName"));
			Assert.Equal("tpl", Read("site/tools/CatalogImport.exe.config", "//@templateSource"));
			Assert.Equal("lic", Read("site/tools/LicenseManager.exe.config", "//add[@name='fileProvider']/@storagePath"));
			// LicenseManager keeps "x" here while CatalogImport gets Shop from the same input, so
			// each file gets only the edits its name calls for.
			Assert.Equal("x", Read("site/tools/LicenseManager.exe.config", "//Application/@defaultApplicationName"));
		}

		[Fact]
		public void SearchIndexIsUncOnlyUnderUnitTestsAndQuartzGetsNoApplicationName()
		{
			Write("site/UnitTests/Mediachase.Search.config", Search);
			Write("site/Mediachase.Search.config", Search);
			Write("site/Quartz/connectionStrings.config", Conn);

			Run("true");

			// Only the copy under UnitTests gets the UNC path, both on the indexer entry and on
			// the Indexers element; the top-level copy gets idx.
			Assert.Equal("unc", Read("site/UnitTests/Mediachase.Search.config", "//add/@basePath"));
			Assert.Equal("unc", Read("site/UnitTests/Mediachase.Search.config", "/Mediachase.Search/Indexers/@basePath"));
			Assert.Equal("idx", Read("site/Mediachase.Search.config", "//add/@basePath"));
			// The connection string has the same parts as the site copy but no Application Name.
			Assert.Equal("Data Source=srv;Initial Catalog=Ecf;User ID=sa;Password=pw", Read("site/Quartz/connectionStrings.config", "//@connectionString"));
		}

		[Fact]
		public void EmptyUserGivesIntegratedSecurityAndFalseKeepsCustomErrors()
		{
			Write("site/web.config", Web);
			Write("site/connectionStrings.config", Conn);
			Write("site/Quartz/connectionStrings.config", Conn);

			// An empty SqlUserId replaces the User ID and Password parts with Integrated
			// Security=True.
			Run("false", "");

			Assert.Equal("On", Read("site/web.config", "//customErrors/@mode"));
			Assert.Equal("Data Source=srv;Initial Catalog=Ecf;Integrated Security=True;Application Name=Shop", Read("site/connectionStrings.config", "//@connectionString"));
			Assert.Equal("Data Source=srv;Initial Catalog=Ecf;Integrated Security=True", Read("site/Quartz/connectionStrings.config", "//@connectionString"));
		}

		[Fact]
		public void UnknownPropertyStopsTheRun()
		{
			Write("site/web.config", Web);
			Write("UserProperties.xml", "<Props><Colour>red</Colour></Props>");

			// Update is called directly because Run would overwrite this UserProperties.xml. The
			// unknown Colour element must throw, and web.config still says On afterwards, so
			// nothing was written before the failure.
			Assert.ThrowsAny<Exception>(() => new UpdateConfigFiles.Program().Update(new[] { Path.Combine(root, "site"), "true" }));
			Assert.Equal("On", Read("site/web.config", "//customErrors/@mode"));
		}
	}
}
