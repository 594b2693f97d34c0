// Start program of the installer stand-in: loads a wizard module as the installer does and runs it.
// Usage: EPiServer.Install.exe <module dll> <module script> [<web application folder> [feature=true|false ...]]
// With a folder, the installer has chosen the application itself: the module skips its selection pages and
// finds the import tool under that folder.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EPiServer.Install.CMS.UI.Wizards;

namespace EPiServer.Install
{
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			Type type = Assembly.LoadFrom(args[0]).GetTypes().First(t => t.IsSubclassOf(typeof(InstallModuleWizard)));
			var wizard = (InstallModuleWizard)Activator.CreateInstance(type, Path.GetFullPath(args[1]));
			if (args.Length > 2)
			{
				type.GetProperty("SkipApplicationSelection").SetValue(wizard, true);
				type.GetProperty("MediachaseImportTool").SetValue(wizard, Path.Combine(Path.GetFullPath(args[2]), "MediachaseECF", "Tools.zip"));
				foreach (string feature in args.Skip(3))
					wizard.Features[feature.Split('=')[0]] = bool.Parse(feature.Split('=')[1]);
			}
			Application.Run(wizard);
			type.GetMethod("DeleteTemporaryInstallerFiles").Invoke(wizard, null);
		}
	}
}
