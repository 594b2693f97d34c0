// Stand-in for the commerce framework's licence storage and licence server client.
// Licences are files <Id>.lic in the folder that the program's config names at
// configuration/mediachase.license/licenseProvider/providers/add[@name='fileProvider']/@storagePath,
// in the replacement's own format:
// <License Id Product Edition Customer Email Company Activated Expires><Component Code><Constraint Code Value/></Component></License>
// Nothing reads these files to allow anything. The licence server stand-in refuses every key.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Xml;
using Mediachase.Commerce.Core;

namespace Mediachase.Licensing
{
	public static class CommerceLicensing
	{
		static string StoragePath
		{
			get { return Store.ConfigValue("configuration/mediachase.license/licenseProvider/providers/add[@name='fileProvider']/@storagePath"); }
		}

		/// <summary>Stores the licence text under its id.</summary>
		public static void SetLicense(string license)
		{
			var doc = new XmlDocument();
			doc.LoadXml(license);
			string id = doc.DocumentElement.GetAttribute("Id");
			if (id.Length == 0 || id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
				throw new ArgumentException("The licence has no valid Id.");
			Directory.CreateDirectory(StoragePath);
			File.WriteAllText(Path.Combine(StoragePath, id + ".lic"), license);
		}

		public static CommerceLicenseInfo[] GetLicenseInfo()
		{
			if (!Directory.Exists(StoragePath))
				return new CommerceLicenseInfo[0];
			return Directory.GetFiles(StoragePath, "*.lic").OrderBy(f => f).Select(Read).ToArray();
		}

		public static void RemoveLicense(string id)
		{
			File.Delete(Path.Combine(StoragePath, Path.GetFileName(id) + ".lic"));
		}

		/// <summary>Asks the licence server for the licence of the key; the stand-in server refuses every key.</summary>
		public static void InstallLicense(string key, out string message)
		{
			message = "The licence server refused the key " + key + ".";
		}

		static CommerceLicenseInfo Read(string file)
		{
			var doc = new XmlDocument();
			doc.Load(file);
			XmlElement root = doc.DocumentElement;
			var info = new CommerceLicenseInfo
			{
				Product = root.GetAttribute("Product"),
				Edition = root.GetAttribute("Edition"),
				Customer = root.GetAttribute("Customer"),
				Email = root.GetAttribute("Email"),
				Company = root.GetAttribute("Company"),
				Activated = Date(root, "Activated"),
				Expires = Date(root, "Expires"),
				Components = new Hashtable()
			};
			foreach (XmlElement component in root.SelectNodes("Component"))
			{
				var constraints = new Hashtable();
				foreach (XmlElement constraint in component.SelectNodes("Constraint"))
					constraints[constraint.GetAttribute("Code")] = constraint.GetAttribute("Value");
				info.Components[component.GetAttribute("Code")] = constraints;
			}
			return info;
		}

		static DateTime? Date(XmlElement element, string name)
		{
			if (!element.HasAttribute(name))
				return null;
			return XmlConvert.ToDateTime(element.GetAttribute(name), XmlDateTimeSerializationMode.Local);
		}
	}

	public class CommerceLicenseInfo
	{
		public string Product { get; set; }
		public string Edition { get; set; }
		public string Customer { get; set; }
		public string Email { get; set; }
		public string Company { get; set; }
		public DateTime? Activated { get; set; }
		public DateTime? Expires { get; set; }
		/// <summary>Component code to a Hashtable of constraint code to value.</summary>
		public Hashtable Components { get; set; }
	}
}
