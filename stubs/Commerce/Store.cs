// Stand-in for the commerce framework's database: one XML file read and written through a DataSet.
// Its place comes from the connection string EcfSqlConnection: Data Source is the folder,
// Initial Catalog the file's name.
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Xml;

namespace Mediachase.Commerce.Core
{
	internal class Store
	{
		public readonly DataSet Data = new DataSet("CommerceStore");
		readonly string _path;

		Store(string path)
		{
			_path = path;
			Table("Application", "ApplicationId", typeof(Guid), "Name", typeof(string));
			Table("Site", "SiteId", typeof(Guid), "ApplicationId", typeof(Guid), "Name", typeof(string), "Description", typeof(string), "IsDefault", typeof(bool));
			Table("Catalog", "CatalogId", typeof(int), "ApplicationId", typeof(Guid), "Name", typeof(string), "IsActive", typeof(bool), "StartDate", typeof(DateTime), "EndDate", typeof(DateTime));
			Table("CatalogNode", "CatalogNodeId", typeof(int), "ApplicationId", typeof(Guid), "CatalogId", typeof(int), "ParentNodeId", typeof(int), "Code", typeof(string), "Name", typeof(string), "IsActive", typeof(bool), "StartDate", typeof(DateTime), "EndDate", typeof(DateTime));
			Table("CatalogEntry", "CatalogEntryId", typeof(int), "ApplicationId", typeof(Guid), "CatalogId", typeof(int), "Code", typeof(string), "Name", typeof(string));
			Table("NodeEntryRelation", "CatalogId", typeof(int), "CatalogNodeId", typeof(int), "CatalogEntryId", typeof(int));
			if (File.Exists(path))
				Data.ReadXml(path, XmlReadMode.IgnoreSchema);
		}

		void Table(string name, params object[] columns)
		{
			DataTable table = Data.Tables.Add(name);
			for (int i = 0; i < columns.Length; i += 2)
				table.Columns.Add((string)columns[i], (Type)columns[i + 1]);
		}

		/// <summary>Opens the store named by the EcfSqlConnection connection string.</summary>
		public static Store Open()
		{
			ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings["EcfSqlConnection"];
			if (settings == null)
				throw new ConfigurationErrorsException("The connection string EcfSqlConnection is missing.");
			var builder = new DbConnectionStringBuilder { ConnectionString = settings.ConnectionString };
			return new Store(Path.Combine((string)builder["Data Source"], (string)builder["Initial Catalog"]));
		}

		public void Save()
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(_path));
			Directory.CreateDirectory(folder);
			Data.WriteXml(_path);
		}

		public DataRow[] Rows(string table, Guid applicationId)
		{
			return Data.Tables[table].Rows.Cast<DataRow>().Where(r => (Guid)r["ApplicationId"] == applicationId).ToArray();
		}

		public int NextId(string table, string column)
		{
			return Data.Tables[table].Rows.Cast<DataRow>().Select(r => (int)r[column]).DefaultIfEmpty(0).Max() + 1;
		}

		/// <summary>Returns the id of the named application, adding the application at its first use.</summary>
		public Guid ApplicationId(string name)
		{
			DataRow row = Data.Tables["Application"].Rows.Cast<DataRow>().FirstOrDefault(r => (string)r["Name"] == name);
			if (row == null)
			{
				row = Data.Tables["Application"].Rows.Add(Guid.NewGuid(), name);
				Save();
			}
			return (Guid)row["ApplicationId"];
		}

		/// <summary>Returns the id of the application that the program's config names.</summary>
		public Guid CurrentApplicationId()
		{
			return ApplicationId(ConfigValue("configuration/CommerceFramework/Application/@defaultApplicationName"));
		}

		/// <summary>Reads one value from the running program's configuration file.</summary>
		public static string ConfigValue(string xpath)
		{
			var doc = new XmlDocument();
			doc.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
			XmlNode node = doc.SelectSingleNode(xpath);
			return node == null ? null : node.Value;
		}
	}
}
