using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;

namespace Tests
{
	/// <summary>
	/// Runs the built programs as a user would, under Mono, and reads the store they write.
	/// </summary>
	static class Tools
	{
		public static readonly string Root = FindRoot();
		static readonly string Configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)).Parent.Name;

		static string FindRoot()
		{
			var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			while (!File.Exists(Path.Combine(dir.FullName, "Enterprise.sln")))
				dir = dir.Parent;
			return dir.FullName;
		}

		/// <summary>The folder a part's program is built into.</summary>
		public static string BinOf(string part)
		{
			return Path.Combine(Root, part, "bin", Configuration, "net452");
		}

		public static string NewFolder()
		{
			string dir = Path.Combine(Path.GetTempPath(), "ent" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>Runs a program in the working folder and returns what it printed.</summary>
		public static string Run(string exe, string workingFolder, params string[] args)
		{
			var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args))
			{
				WorkingDirectory = workingFolder,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			using (Process process = Process.Start(info))
			{
				string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		/// <summary>Zips one Catalog.xml with the given text.</summary>
		public static string CatalogZip(string folder, string name, string catalogXml)
		{
			string content = Path.Combine(folder, name);
			Directory.CreateDirectory(content);
			File.WriteAllText(Path.Combine(content, "Catalog.xml"), catalogXml);
			string zip = content + ".zip";
			ZipFile.CreateFromDirectory(content, zip);
			return zip;
		}

		public static DataSet Store(string file)
		{
			var data = new DataSet();
			data.ReadXml(file);
			return data;
		}
	}
}
