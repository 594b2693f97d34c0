// Stand-in for the CMS licensing: the licence runtime, which checks a licence file against the public key
// resource that the caller names in the given assembly (no stand-in assembly carries one, so every licence
// file is refused), the licence service, which refuses every request, and the site's licence options,
// kept in the host site's App_Data/SiteInformation.xml.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Web.Hosting;
using System.Xml;
using System.Xml.Linq;
using EPiServer.Configuration;

namespace EPiServer.Licensing
{
	public class LicenseException : Exception
	{
		public LicenseException(string message) : base(message) { }
		public LicenseException(string message, Exception inner) : base(message, inner) { }
	}

	public class LicenseValidationException : LicenseException
	{
		public LicenseValidationException(string message, Exception inner) : base(message, inner) { }
	}

	public static class RestrictionTypes
	{
		public class ValidToRestriction
		{
			public DateTime Date { get; set; }
		}
	}

	public class Restriction
	{
		public ArrayList Entries { get; } = new ArrayList();
	}

	public class LicenseData
	{
		public NameValueCollection MetaData { get; } = new NameValueCollection();
		public List<Restriction> Restrictions { get; } = new List<Restriction>();

		/// <summary>Refuses a licence whose valid-to date has passed.</summary>
		public void Validate()
		{
			foreach (RestrictionTypes.ValidToRestriction validTo in Restrictions.SelectMany(r => r.Entries.OfType<RestrictionTypes.ValidToRestriction>()))
				if (validTo.Date < DateTime.Now)
					throw new LicenseException("The licence expired on " + validTo.Date.ToShortDateString() + ".");
		}
	}

	public static class LicenseRuntime
	{
		/// <summary>
		/// Loads a signed licence file of the site: <License><MetaData><add key value/></MetaData>
		/// <ValidTo date/><Signature/></License>, checked against the RSA key in the named resource.
		/// </summary>
		public static LicenseData LoadLicense(Assembly assembly, string fileName, string product, string publicKeyResource)
		{
			Stream key = assembly.GetManifestResourceStream(publicKeyResource);
			if (key == null)
				throw new LicenseException("The licence of " + product + " cannot be checked: " + assembly.GetName().Name + " holds no public key " + publicKeyResource + ".");
			var rsa = new RSACryptoServiceProvider();
			rsa.FromXmlString(new StreamReader(key).ReadToEnd());
			var doc = new XmlDocument { PreserveWhitespace = true };
			doc.Load(HostingEnvironment.MapPath("~/" + fileName));
			var signed = new SignedXml(doc);
			XmlNodeList signature = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
			if (signature.Count != 1)
				throw new LicenseException("The licence is not signed.");
			signed.LoadXml((XmlElement)signature[0]);
			if (!signed.CheckSignature(rsa))
				throw new LicenseException("The licence signature is not valid.");
			var license = new LicenseData();
			foreach (XmlElement add in doc.SelectNodes("/License/MetaData/add"))
				license.MetaData.Add(add.GetAttribute("key"), add.GetAttribute("value"));
			var restriction = new Restriction();
			foreach (XmlElement validTo in doc.SelectNodes("/License/ValidTo"))
				restriction.Entries.Add(new RestrictionTypes.ValidToRestriction { Date = XmlConvert.ToDateTime(validTo.GetAttribute("date"), XmlDateTimeSerializationMode.Local) });
			license.Restrictions.Add(restriction);
			return license;
		}
	}

	public enum LicenseAction
	{
		None,
		EmailAlert,
		AutoRenewMonthly
	}

	public static class LicenseFileHandler
	{
		public static void SaveFile(byte[] content, string path)
		{
			File.WriteAllBytes(path, content);
		}
	}

	public class SiteLicense
	{
		public string FilePath { get; set; }

		public bool LicenseFileExists
		{
			get { return !string.IsNullOrEmpty(FilePath) && File.Exists(FilePath); }
		}
	}

	public class SiteLicenseData
	{
		public string MailAddressTo { get; set; }
		public LicenseAction LicenseAction { get; set; }
	}

	public class SiteInformation
	{
		public SiteInformation(SiteElement site)
		{
			SiteId = site.SiteId;
			License = new SiteLicense { FilePath = site.LicenseFilePath };
			SiteLicenseData = new SiteLicenseData();
			SiteHosts = new List<HostSetting>();
		}

		public string SiteId { get; set; }
		public SiteLicense License { get; private set; }
		public SiteLicenseData SiteLicenseData { get; private set; }
		public IList<HostSetting> SiteHosts { get; set; }
	}

	public static class SiteInformationHandler
	{
		static string StoreFile
		{
			get { return HostingEnvironment.MapPath("~/App_Data/SiteInformation.xml"); }
		}

		static XDocument Load()
		{
			return File.Exists(StoreFile) ? XDocument.Load(StoreFile) : new XDocument(new XElement("Sites"));
		}

		static XElement SiteElementOf(XDocument doc, string siteId)
		{
			return doc.Root.Elements("Site").FirstOrDefault(s => (string)s.Attribute("Id") == siteId);
		}

		/// <summary>Returns the site's licence information, or null for a site with no id.</summary>
		public static SiteInformation GetSiteInformation(string siteId, bool includeLicense)
		{
			if (string.IsNullOrEmpty(siteId))
				return null;
			var information = new SiteInformation(new SiteElement { SiteId = siteId, LicenseFilePath = HostingEnvironment.MapPath("~/License.config") });
			XElement site = SiteElementOf(Load(), siteId);
			if (site != null)
			{
				information.SiteLicenseData.LicenseAction = (LicenseAction)Enum.Parse(typeof(LicenseAction), (string)site.Attribute("Action"));
				information.SiteLicenseData.MailAddressTo = (string)site.Attribute("MailAddressTo");
			}
			return information;
		}

		public static void UpdateManagmentOption(string siteId, LicenseAction action, string mailAddressTo)
		{
			XDocument doc = Load();
			XElement site = SiteElementOf(doc, siteId ?? "");
			if (site == null)
				doc.Root.Add(site = new XElement("Site", new XAttribute("Id", siteId ?? "")));
			site.SetAttributeValue("Action", action);
			site.SetAttributeValue("MailAddressTo", mailAddressTo);
			doc.Save(StoreFile);
		}

		public static bool ActivateLicense(string siteId, string activationKey, bool saveFile)
		{
			throw Refused();
		}

		public static bool Updatelicense(string siteId, bool saveFile)
		{
			throw Refused();
		}

		public static bool GetDemoLicenseInfo(string siteId, bool saveFile)
		{
			throw Refused();
		}

		/// <summary>The licence service stand-in refuses every request.</summary>
		static LicenseException Refused()
		{
			return new LicenseException("The licence service refused the request.");
		}
	}
}
