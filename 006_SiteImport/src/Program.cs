/*
 * Reads a site definition from the file named by the sole command-line argument and passes its
 * stream to the import helper for the current application, printing a banner and progress
 * messages. Any other argument count prints a usage line instead.
 */
using System;
using System.Reflection;
using Mediachase.Cms;
using Mediachase.Cms.ImportExport;
using Mediachase.Commerce.Core;

namespace SiteImport
{
	class Program
	{
		static void Main(string[] args)
		{
			Version version = Assembly.GetExecutingAssembly().GetName().Version;
			Console.WriteLine(String.Format("Fabrikam (R) Site Import Utility Version {0}.", version));
			Console.WriteLine(String.Format("Copyright (C) Fabrikam Inc. 2008. All rights reserved."));
			Console.WriteLine("");

			// Start importing
			if (args.Length == 1)
			{
				try
				{
					ImportSite(args[0]);
				}
				catch (Exception ex)
				{
					throw new Exception(ex.Message, ex);
				}
			}
			else
				Console.WriteLine("Need proper parameters to import a site");
		}

		private static void ImportSite(string sitePath)
		{
			ImportExportHelper helper = new ImportExportHelper();

			// Read data
			try
			{
				// FileMode.Open throws when the file is missing, and that error is rewrapped
				// below.
				using (System.IO.FileStream file = System.IO.File.Open(sitePath, System.IO.FileMode.Open))
				{
					Console.WriteLine("Importing site definition");
					helper.ImportSite(file, AppContext.Current.ApplicationId, Guid.Empty, false);
				}
			}
			catch (Exception ex)
			{
				throw new Exception(ex.Message, ex);
			}
			// Printed only when the import returned without throwing.
			Console.WriteLine("Successfully imported site definition");
		}

	}
}
