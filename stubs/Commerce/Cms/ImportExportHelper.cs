// Stand-in for the CMS part of the commerce framework: stores a site definition in the application's
// data. The definition is the replacement's own format: <Site Name="..." Description="..." />.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Mediachase.Commerce.Core;

namespace Mediachase.Cms.ImportExport
{
	public class ImportExportHelper
	{
		public void ImportSite(Stream input, Guid applicationId, Guid siteId, bool isDefault)
		{
			var doc = new XmlDocument();
			doc.Load(input);
			Store store = Store.Open();
			DataTable sites = store.Data.Tables["Site"];
			DataRow row = sites.Rows.Cast<DataRow>().FirstOrDefault(r => (Guid)r["SiteId"] == siteId);
			if (row == null)
				row = sites.Rows.Add(siteId == Guid.Empty ? Guid.NewGuid() : siteId);
			row["ApplicationId"] = applicationId;
			row["Name"] = doc.DocumentElement.GetAttribute("Name");
			row["Description"] = doc.DocumentElement.GetAttribute("Description");
			row["IsDefault"] = isDefault;
			store.Save();
		}
	}
}
