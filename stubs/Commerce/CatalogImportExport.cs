// Stand-in for the commerce framework's catalog import. It reads the replacement's own export format:
// <Catalogs><Catalog Name IsActive StartDate EndDate><Node Code Name IsActive StartDate EndDate>
// (nodes nest) ... <Entry Code Name Nodes="code code" /></Catalog></Catalogs>
// Catalogs are matched by name, nodes and entries by code, within the application.
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using Mediachase.Commerce.Core;

namespace Mediachase.Commerce.Catalog.ImportExport
{
	public class CatalogImportExport
	{
		/// <summary>
		/// baseFolder is ignored in this stub, whereas the framework's import resolves files named
		/// by the import data against that base path.
		/// </summary>
		public void Import(Stream input, Guid applicationId, string baseFolder)
		{
			var doc = new XmlDocument();
			doc.Load(input);
			Store store = Store.Open();
			foreach (XmlElement catalog in doc.DocumentElement.SelectNodes("Catalog"))
			{
				DataRow row = Find(store, "Catalog", applicationId, "Name", catalog.GetAttribute("Name"), "CatalogId");
				SetState(row, catalog);
				int catalogId = (int)row["CatalogId"];
				ImportNodes(store, applicationId, catalogId, 0, catalog);
				foreach (XmlElement entry in catalog.SelectNodes("Entry"))
				{
					DataRow entryRow = Find(store, "CatalogEntry", applicationId, "Code", entry.GetAttribute("Code"), "CatalogEntryId");
					entryRow["CatalogId"] = catalogId;
					entryRow["Name"] = entry.GetAttribute("Name");
					int entryId = (int)entryRow["CatalogEntryId"];
					DataTable relations = store.Data.Tables["NodeEntryRelation"];
					foreach (DataRow old in relations.Rows.Cast<DataRow>().Where(r => (int)r["CatalogEntryId"] == entryId).ToArray())
						relations.Rows.Remove(old);
					foreach (string code in entry.GetAttribute("Nodes").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
					{
						DataRow node = store.Rows("CatalogNode", applicationId).First(r => (string)r["Code"] == code);
						relations.Rows.Add(catalogId, node["CatalogNodeId"], entryId);
					}
				}
			}
			store.Save();
		}

		static void ImportNodes(Store store, Guid applicationId, int catalogId, int parentId, XmlElement parent)
		{
			foreach (XmlElement node in parent.SelectNodes("Node"))
			{
				DataRow row = Find(store, "CatalogNode", applicationId, "Code", node.GetAttribute("Code"), "CatalogNodeId");
				row["CatalogId"] = catalogId;
				row["ParentNodeId"] = parentId;
				row["Name"] = node.GetAttribute("Name");
				SetState(row, node);
				ImportNodes(store, applicationId, catalogId, (int)row["CatalogNodeId"], node);
			}
		}

		/// <summary>Finds the application's row with the key, or adds one with a new id.</summary>
		static DataRow Find(Store store, string table, Guid applicationId, string key, string value, string idColumn)
		{
			DataRow row = store.Rows(table, applicationId).FirstOrDefault(r => (string)r[key] == value);
			if (row != null)
				return row;
			row = store.Data.Tables[table].NewRow();
			row[idColumn] = store.NextId(table, idColumn);
			row["ApplicationId"] = applicationId;
			row[key] = value;
			store.Data.Tables[table].Rows.Add(row);
			return row;
		}

		static void SetState(DataRow row, XmlElement element)
		{
			row["IsActive"] = element.GetAttribute("IsActive") != "false";
			row["StartDate"] = element.HasAttribute("StartDate") ? XmlConvert.ToDateTime(element.GetAttribute("StartDate"), XmlDateTimeSerializationMode.Local) : DateTime.MinValue;
			row["EndDate"] = element.HasAttribute("EndDate") ? XmlConvert.ToDateTime(element.GetAttribute("EndDate"), XmlDateTimeSerializationMode.Local) : DateTime.MaxValue;
		}
	}
}
