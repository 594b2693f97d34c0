/*
 * Keeps one process-wide Setting object that is read from App_Data/CommerceSettings.xml with
 * XmlSerializer on the first access and written back to that file on demand. The first read of
 * Setting deserializes the file, or makes an empty Setting when there is no file, and caches the
 * result. Callers change the returned object in place and then call Save, which rewrites the whole
 * file from the cached object.
 */
using System.IO;
using System.Web.Hosting;
using System.Xml.Serialization;

namespace EPiServer.Business.Commerce
{
    /// <summary>
    /// The commerce settings of the web application, kept in App_Data/CommerceSettings.xml.
    /// </summary>
    public class Setting
    {
        public string CommerceManagerLink { get; set; }

        public int ProductListPageType { get; set; }

        public int ProductDetailPageType { get; set; }
    }

    /// <summary>
    /// Loads the settings once and saves them back to the settings file.
    /// </summary>
    public class SettingFactory
    {
        private static readonly SettingFactory _instance = new SettingFactory();

        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(Setting));

        /// <summary>
        /// Null until the first read of Setting, then the cached object. It is never reloaded, so
        /// changes made to the file on disk after that read are not seen.
        /// </summary>
        private Setting _setting;

        public static SettingFactory Instance
        {
            get { return _instance; }
        }

        private static string FileName
        {
            get { return HostingEnvironment.MapPath("~/App_Data/CommerceSettings.xml"); }
        }

        public Setting Setting
        {
            get
            {
                if (_setting == null)
                {
                    if (File.Exists(FileName))
                    {
                        using (var stream = File.OpenRead(FileName))
                        {
                            _setting = (Setting)_serializer.Deserialize(stream);
                        }
                    }
                    else
                    {
                        _setting = new Setting();
                    }
                }
                return _setting;
            }
        }

        public void Save()
        {
            // CreateDirectory does nothing when App_Data already exists. Without this step,
            // File.Create would fail on a site that has no App_Data folder.
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            // File.Create truncates an existing file, so the whole file is replaced and not
            // merged.
            using (var stream = File.Create(FileName))
            {
                // This goes through the Setting property, not the field. A Save before any read
                // therefore loads the file first, or writes a Setting with defaults (null link and
                // 0 for both page types).
                _serializer.Serialize(stream, Setting);
            }
        }
    }
}
