/*
 * Runs the built LicenseManager console tool in a fresh folder with its INSTALL, INFO and
 * UNINSTALL commands, and checks only the text it prints.
 */
using System.IO;
using Xunit;

namespace Tests
{
	public class LicenseManagerTests
	{
		static readonly string Exe = Path.Combine(Tools.BinOf("005_LicenseManager"), "LicenseManager.exe");

		static string License(string id, string customer)
		{
			// Builds unsigned licence XML with a given Id and customer. The two files need
			// different Ids because UNINSTALL takes the Id.
			return "<License Id=\"" + id + "\" Product=\"Commerce\" Edition=\"Enterprise\" Customer=\"" + customer
				+ "\" Expires=\"2027-01-01T00:00:00\"><Component Code=\"Catalog\"><Constraint Code=\"MaxEntries\" Value=\"1000\" /></Component></License>";
		}

		[Fact]
		public void InstallListAndUninstallLicenceFiles()
		{
			string dir = Tools.NewFolder();
			File.WriteAllText(Path.Combine(dir, "a.lic"), License("LIC-1", "Ann"));
			File.WriteAllText(Path.Combine(dir, "b.lic"), License("LIC-2", "Bob"));

			Assert.Contains("LICENSE INSTALLED SUCCESSFULLY", Tools.Run(Exe, dir, "INSTALL", "a.lic"));
			Tools.Run(Exe, dir, "INSTALL", "b.lic");
			string info = Tools.Run(Exe, dir, "INFO");
			Assert.Contains("Customer:\tAnn", info);
			Assert.Contains("Customer:\tBob", info);
			Assert.Contains("Component: Catalog", info);
			Assert.Contains("MaxEntries: 1000", info);

			// Uninstalling LIC-1 removes Ann's licence and leaves Bob's listed.
			Tools.Run(Exe, dir, "UNINSTALL", "LIC-1");
			info = Tools.Run(Exe, dir, "INFO");
			Assert.DoesNotContain("Ann", info);
			Assert.Contains("Customer:\tBob", info);
		}

		[Fact]
		public void KeyIsRefusedAndLicAnywhereMeansAFile()
		{
			string dir = Tools.NewFolder();

			// ABC-123 is taken as a key and refused. missing.license is taken as a file path, so
			// the run reports FileNotFoundException and not the refusal message.
			Assert.Contains("FAILED TO INSTALL THE LICENSE: ", Tools.Run(Exe, dir, "INSTALL", "ABC-123"));
			string file = Tools.Run(Exe, dir, "INSTALL", "missing.license");
			Assert.Contains("FileNotFoundException", file);
			Assert.DoesNotContain("FAILED TO INSTALL", file);
		}

		[Fact]
		public void BadParametersPrintHelp()
		{
			string dir = Tools.NewFolder();

			// With no arguments the tool prints its syntax help without the error line. A
			// lowercase info command, INSTALL with no argument, or UNINSTALL with two arguments
			// each print the error.
			Assert.DoesNotContain("Invalid parameters!", Tools.Run(Exe, dir));
			Assert.Contains("The syntax of this command is:", Tools.Run(Exe, dir));
			Assert.Contains("Invalid parameters!", Tools.Run(Exe, dir, "info"));
			Assert.Contains("Invalid parameters!", Tools.Run(Exe, dir, "INSTALL"));
			Assert.Contains("Invalid parameters!", Tools.Run(Exe, dir, "UNINSTALL", "a", "b"));
		}
	}
}
