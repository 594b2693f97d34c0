/*
 * Command-line tool that prints a banner and then acts on its first argument to list, install or
 * remove licenses through CommerceLicensing. INFO prints every license returned. INSTALL takes
 * exactly one more argument, which it treats as a license file if the argument contains ".lic" and
 * as a key otherwise. UNINSTALL takes a license id. Any other argument pattern prints an error
 * followed by the help text.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;
using System.IO;
using Mediachase.Licensing;

namespace LicenseManager
{
	class Program
	{
		static void Main(string[] args)
		{
			Console.WriteLine(String.Format("Examplesoft (R) License Manager Utility Version {0}.", Assembly.GetExecutingAssembly().GetName().Version));
			Console.WriteLine(String.Format("Copyright (C) Examplesoft LLC 2008. All rights reserved."));
			Console.WriteLine("");
			// Command words are compared case-sensitively, so "info" falls through to the
			// invalid-parameters branch. With no arguments at all, the help text is shown instead.
			if (args.Length == 0)
				DisplayHelp();
			else if (args[0] == "INFO")
				DisplayLicenseInfo();
			else if (args[0] == "INSTALL" && args.Length == 2)
			{
				// This is a substring test, so an argument such as "a.lic.bak" is also read as a
				// file path.
				if (args[1].Contains(".lic"))
					InstallLicenseFile(args[1]);
				else
					InstallLicenseKey(args[1]);
			}
			else if (args[0] == "UNINSTALL" && args.Length == 2)
				UninstallLicense(args[1]);
			else
			{
				Console.WriteLine("Invalid parameters!");
				DisplayHelp();
			}
		}

		public static void DisplayHelp()
		{
			Console.WriteLine("The syntax of this command is:");
			Console.WriteLine("");
			Console.WriteLine("LicenseManager [INFO] [INSTALL [licensefile | key]] [UNINSTALL licenseid]");
			Console.WriteLine("");
			Console.WriteLine("  licensefile \t .lic file");
			Console.WriteLine("  key \t license key");
		}

		/// <summary>
		/// Removes the license by id and prints no confirmation.
		/// </summary>
		public static void UninstallLicense(string licenseId)
		{
			CommerceLicensing.RemoveLicense(licenseId);
		}

		public static void InstallLicenseFile(string filePath)
		{
			Encoding enc = Encoding.UTF8;
			FileInfo fileInfo = new FileInfo(filePath);
			if (fileInfo != null)
			{
				// The buffer is sized to the whole file, and its bytes are decoded as UTF-8 text
				// before being passed to SetLicense.
				FileStream fs = fileInfo.OpenRead();
				byte[] buf = new byte[fileInfo.Length];
				fs.Read(buf, 0, (int)fileInfo.Length);
				CommerceLicensing.SetLicense(enc.GetString(buf));
				fs.Close();
			}

			Console.WriteLine("LICENSE INSTALLED SUCCESSFULLY");
		}

		public static void InstallLicenseKey(string key)
		{
			string message = string.Empty;
			// Failure is reported only through the out message, and a null or empty message counts
			// as success.
			CommerceLicensing.InstallLicense(key, out message);
			if (!String.IsNullOrEmpty(message))
			{
				Console.WriteLine("FAILED TO INSTALL THE LICENSE: " + message);
			}
			else
				Console.WriteLine("LICENSE INSTALLED SUCCESSFULLY");
		}

		public static void DisplayLicenseInfo()
		{
			// Each license is printed as its own block, so an empty array prints nothing.
			CommerceLicenseInfo[] licenseInfoList = CommerceLicensing.GetLicenseInfo();
			foreach(CommerceLicenseInfo license in licenseInfoList)
			DisplayLicenseInfo(license);
		}
		
		public static void DisplayLicenseInfo(CommerceLicenseInfo license)
		{
			Console.WriteLine(String.Format("Product: {0}", license.Product));
			Console.WriteLine(String.Format("Edition: {0}", license.Edition));
			Console.WriteLine("Licensed to:");
			Console.WriteLine(String.Format("\tCustomer:\t{0}", license.Customer));
			Console.WriteLine(String.Format("\tEmail:\t{0}", license.Email));
			Console.WriteLine(String.Format("\tCompany:\t{0}", license.Company));
			Console.WriteLine();
			// Activated and Expires are nullable, and a missing date prints as an empty field.
			Console.WriteLine(String.Format("Activated:\t{0}", license.Activated != null ? license.Activated.Value.ToString() : ""));
			Console.WriteLine(String.Format("Expires:\t{0}", license.Expires != null ? license.Expires.Value.ToString() : ""));
			Console.WriteLine();
			Console.WriteLine("Components");
			foreach (String componentCode in license.Components.Keys)
			{
				Console.WriteLine(String.Format("\tComponent: {0}", componentCode));
				// Each component code maps to a Hashtable from constraint code to value, which is
				// printed one tab deeper using ToString.
				Hashtable constraints = (Hashtable)license.Components[componentCode];
				foreach(String constraintCode in constraints.Keys)
				{
					Console.WriteLine(String.Format("\t\t{0}: {1}", constraintCode, constraints[constraintCode].ToString()));
				}
			}
			// A dashed line separates consecutive license blocks.
			Console.WriteLine("------------------------------------------------------------");
		}
	}
}
