/*
 * Exercises the sample install wizard. WebApplication builds an application folder whose Tools.zip
 * holds the import tool, a connection config that points at a given store folder, and two catalog
 * exports. Show opens the wizard with the site path filled in, Next moves through the pages, and
 * the tests read the status text and the store file the import writes.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using EPiServer.Business.Commerce.Wizard;
using EPiServer.Install.UI.Controls;
using Xunit;

namespace Tests
{
	/// <summary>Runs the wizard module in the installer stand-in, in a real window (under xvfb-run).</summary>
	public class WizardTests
	{
		static readonly string Script = Path.Combine(Tools.BinOf("003_EPiServerBusinessCommerceWizard"), "InstallCommerceSample.xml");

		/// <summary>A web application whose Tools.zip holds CatalogImport, its config pointing at the store, and the two sample catalogs.</summary>
		static string WebApplication(string store)
		{
			string tools = Tools.NewFolder();
			foreach (string file in Directory.GetFiles(Tools.BinOf("001_CatalogImport")))
				File.Copy(file, Path.Combine(tools, Path.GetFileName(file)));
			// Data Source is the store folder and Initial Catalog a file name, so an import writes
			// store/EcfStore.xml, which the tests inspect.
			File.WriteAllText(Path.Combine(tools, "connectionStringsCatalogImport.config"),
				"<connectionStrings><add name=\"EcfSqlConnection\" connectionString=\"Data Source=" + store + ";Initial Catalog=EcfStore.xml\" /></connectionStrings>");
			Directory.CreateDirectory(Path.Combine(tools, "DataFiles"));
			// Each zip is created in tools and then moved into DataFiles, so Tools.zip carries
			// both under DataFiles with these names.
			File.Move(Tools.CatalogZip(tools, "e", "<Catalogs><Catalog Name=\"Everything\" /></Catalogs>"), Path.Combine(tools, "DataFiles", "CatalogExport-B2C-Everything.zip"));
			File.Move(Tools.CatalogZip(tools, "b", "<Catalogs><Catalog Name=\"Brands\" /></Catalogs>"), Path.Combine(tools, "DataFiles", "CatalogExport-B2C-Brands.zip"));
			string application = Tools.NewFolder();
			Directory.CreateDirectory(Path.Combine(application, "MediachaseECF"));
			// The zip is packed only after every file is in place.
			ZipFile.CreateFromDirectory(tools, Path.Combine(application, "MediachaseECF", "Tools.zip"));
			return application;
		}

		static InstallCommerceSampleWizard Show(string application)
		{
			var wizard = new InstallCommerceSampleWizard(Script);
			wizard.Show();
			wizard.Pages.OfType<SelectSiteControl>().First().PathBox.Text = application;
			return wizard;
		}

		static CheckedListBox Features(InstallCommerceSampleWizard wizard)
		{
			return wizard.Pages.OfType<ModuleFeatureSelectionControl>().First().Controls.OfType<CheckedListBox>().First();
		}

		static string Status(InstallCommerceSampleWizard wizard)
		{
			// Controls[0] of the sample page is read as its status text.
			return wizard.Pages.OfType<InstallCommerceSample>().First().Controls[0].Text;
		}

		[Fact]
		public void SamplePageImportsBothCatalogsAndTemporaryFilesAreDeleted()
		{
			string store = Tools.NewFolder();
			using (InstallCommerceSampleWizard wizard = Show(WebApplication(store)))
			{
				// Two Next calls pass site selection and the feature page; the catalogs are
				// imported on the way, before Install is clicked.
				wizard.Next();
				wizard.Next();

				Assert.IsType<InstallCommerceSample>(wizard.Pages[wizard.CurrentStep]);
				Assert.Equal("Please click on \"Install\" button to continue.", Status(wizard));
				// The catalog names come back in import order, Everything and then Brands.
				Assert.Equal(new[] { "Everything", "Brands" }, Tools.Store(Path.Combine(store, "EcfStore.xml")).Tables["Catalog"].Select().Select(r => r["Name"]).ToArray());
				Assert.True(Directory.Exists(wizard.TemporaryInstallerDirectory));

				wizard.DeleteTemporaryInstallerFiles();
				Assert.False(Directory.Exists(wizard.TemporaryInstallerDirectory));
			}
		}

		[Fact]
		public void ApplicationFilesStayTickedAndNoImportWithoutTheFeatureOrTheTool()
		{
			string store = Tools.NewFolder();
			using (InstallCommerceSampleWizard wizard = Show(WebApplication(store)))
			{
				CheckedListBox features = Features(wizard);
				// Item 0 cannot be unticked, while item 1 can, and with it cleared the store file
				// is never created.
				features.SetItemChecked(0, false);
				features.SetItemChecked(1, false);
				Assert.True(features.GetItemChecked(0));
				Assert.False(features.GetItemChecked(1));

				wizard.Next();
				wizard.Next();
				Assert.Equal("Please click on \"Install\" button to continue.", Status(wizard));
				Assert.False(File.Exists(Path.Combine(store, "EcfStore.xml")));
			}
			// The installer has chosen the folder: only the sample page shows, with the prompt, and Install closes it.
			using (var wizard = new InstallCommerceSampleWizard(Script) { SkipApplicationSelection = true, MediachaseImportTool = Path.Combine(WebApplication(store), "MediachaseECF", "Tools.zip") })
			{
				wizard.Features["importProductCatalog"] = false;
				wizard.Show();
				Assert.IsType<InstallCommerceSample>(wizard.Pages.Single());
				Assert.Equal("Please click on \"Install\" button to continue.", Status(wizard));
				wizard.Next();
				// With only that page, Next finishes and disposes the wizard.
				Assert.True(wizard.IsDisposed);
				Assert.False(File.Exists(Path.Combine(store, "EcfStore.xml")));
			}
			// Without Tools.zip nothing is unpacked; the missing-tool message gives way at once to the Install prompt.
			using (InstallCommerceSampleWizard wizard = Show(Tools.NewFolder()))
			{
				wizard.Next();
				wizard.Next();
				Assert.Equal("Please click on \"Install\" button to continue.", Status(wizard));
				// Nothing was unpacked, so no temporary directory exists.
				Assert.False(Directory.Exists(wizard.TemporaryInstallerDirectory));
			}
		}
	}
}
