/*
 * Rewrites selected XML configuration files under a root folder, using values read from
 * UserProperties.xml in the working directory. Update reads a root path and a custom-errors flag
 * from the command line, then runs the steps in a fixed order. setConfigFileNames walks the tree,
 * collects candidate files and clears their read-only flag. setUserProperties loads the values and
 * builds two connection strings; it must run before any file is written. For each collected file,
 * getConfigType classifies it by name, Update picks a list of properties, and updateXmls turns
 * each property into one or more XPath writes done by XmlUpdateCopy, which loads and saves the
 * file on every call.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;


namespace UpdateConfigFiles
{
    /// <summary>
    /// Keeps all state in instance fields. Main creates one instance and calls Update, which both
    /// fills those fields and reads them back.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Names one value to write into a file. updateXmls maps each member to its XPath or XPaths
        /// and to the field holding its value.
        /// </summary>
        private enum UserPropertyType
                {
                    DataConnectionMainStringSansApp,
                    /// <summary>
                    /// Unlike DataConnectionMainStringSansApp, this writes the connection string
                    /// that still carries the Application Name part.
                    /// </summary>
                    DataConnectionMainString,
                    LicenseStoragePath,
                    SearchIndexPath,
                    /// <summary>
                    /// Holds the same index paths as SearchIndexPath, but updateXmls fills them
                    /// from searchIndexPathUnc instead of searchIndexPath.
                    /// </summary>
                    SearchIndexPathUnc,
                    TemplatePath,
                    StorageBasePath,
                    PublicStorageBasePath, 
                    /// <summary>
                    /// Writes applicationName to the seven XPaths listed in updateXmls.
                    /// ApplicationNameEcfApp writes the same value to a single attribute of an
                    /// Application root element.
                    /// </summary>
                    ApplicationNameGeneric, 
                    ApplicationNameEcfApp
                };

        /// <summary>
        /// Classifies a collected file. getConfigType returns a member cast to int, or -1 for a
        /// name it does not know.
        /// </summary>
        private enum ConfigFileType
        {
            ConnectionString,
            ConnectionStringSansApp,
            QuartzService,
            /// <summary>
            /// Used for baf.config. Its root element is BusinessFoundationSettings, which the
            /// storage XPaths in updateXmls assume.
            /// </summary>
            LibraryStorage,
            MediachaseSearch,
            App,
            EcfApp,
            Web,
            License,
            LicenseVshost
        }
        /// <summary>
        /// Values filled by setUserProperties from UserProperties.xml. Any element missing from
        /// that file leaves its field null. dbConnectionMain and dbConnectionMainSansApp are built
        /// from the others, not read directly.
        /// </summary>
        private string
            dataSource,
            catalogMain,

            sqlUserId, sqlUserPassword,

            applicationName,

            storageBasePath,
            publicStorageBasePath,

            searchIndexPath,
            searchIndexPathUnc,

            templatePath,
            licenseStoragePath,
            tempStoragePath,

            dbConnectionMain,
            dbConnectionMainSansApp;
        /// <summary>
        /// Set from the second command-line argument. When true, Update forces customErrors mode to
        /// Off in every web.config.
        /// </summary>
        private bool customErrorOff;

        /// <summary>
        /// Full paths collected by setConfigFileNames. Update and setConfigFilesReadOnly iterate
        /// over it, so it is null until setConfigFileNames has run.
        /// </summary>
        private string[] _configFileNames;

        /// <summary>
        /// Expects at least two arguments, the root folder and the custom-errors flag, because
        /// Update reads args[0] and args[1] directly.
        /// </summary>
        static void Main(string[] args)
        {
            Program program = new Program();
            program.Update(args);
        }

        /// <summary>
        /// Collects candidate config files below RootPath and makes them writable before anything
        /// is changed.
        /// </summary>
        private void setConfigFileNames(String RootPath)
        {
            string rootPath = Path.GetFullPath(RootPath);

            List<string> allFiles = GetFilesRecursive(rootPath);

            List<string> configFiles = new List<string>();

            string lowerCasePath;

            foreach (string file in allFiles)
            {
                // Matching uses substrings of the whole lower-cased path, not just the file name.
                // A file such as tools/siteimport/other.config is therefore collected too.
                // getConfigType later returns -1 for it, but its attributes have already been
                // changed here.
                lowerCasePath = file.ToLower();

                // ".config" may appear anywhere in the path, so names like x.config.bak also pass
                // this first check.
                if (lowerCasePath.Contains(".config"))
                {
                    //should be a config file, just skip this check if not
                    if (
                        //database
                        lowerCasePath.Contains("connectionstrings.config")
						|| lowerCasePath.Contains("connectionstringssiteimport.config")
						|| lowerCasePath.Contains("connectionstringscatalogimport.config")
						
                        //licensing
                        || lowerCasePath.Contains("licensemanager")
                        
                        //file library settings
                        || lowerCasePath.Contains("baf.config")

                        //generic settings
                        || lowerCasePath.Contains("web.config")
                        || lowerCasePath.Contains("app.config")
						
						//import tools
                        || lowerCasePath.Contains("siteimport")
                        || lowerCasePath.Contains("catalogimport")
                        
                        || lowerCasePath.Contains("ecf.app.config")
                        || lowerCasePath.Contains(@"mediachase.search.config")
                        || lowerCasePath.Contains(@"quartz.server")
                        )
                    {
                        configFiles.Add(file);

                        // Removes only the ReadOnly and Archive bits and keeps every other
                        // attribute. For example, ReadOnly|Archive|Hidden becomes Hidden. Without
                        // this, XmlUpdateCopy could not overwrite read-only files.
                        File.SetAttributes(file, File.GetAttributes(file) & ~(FileAttributes.ReadOnly | FileAttributes.Archive));
                    }
                }
            }

            _configFileNames = new string[configFiles.Count];

            for (int j = 0; j < configFiles.Count; j++)
            {
                _configFileNames[j] = configFiles[j];
            }

            // The count includes files that getConfigType later rejects, so it can be larger than
            // the number of files actually rewritten.
            Console.WriteLine("Config files to change: " + configFiles.Count);
        }

        /// <summary>
        /// The order below matters. The files are collected first, then the values are loaded, and
        /// only then does any write happen.
        /// </summary>
        public void Update(string[] args)
        {
            // The comparison is exact and case-sensitive. "True" or "1" leaves customErrorOff
            // false.
            if (args[1].Equals("true"))
                customErrorOff = true;
            else
                customErrorOff = false;

            setConfigFileNames(args[0]);

            setUserProperties();

            foreach (string cfgName in _configFileNames)
            {
                string cfgFileName = Path.GetFullPath(cfgName);
                // Classification uses only the file name. The full path is kept because the case
                // branches below look at folder names in it.
                int cfgType = getConfigType(cfgFileName);

                // getConfigType has already printed the unknown name. The file is left as is,
                // apart from the attribute change made during collection.
                if (cfgType < 0)
                {
                    //all valid file types are non-negative
                    continue;
                }

                UserPropertyType[] uTypesPerFile;

                switch ((ConfigFileType)cfgType)
                {
                    case ConfigFileType.App:
                        {
                            // These are case-sensitive substring tests on the full path. App files
                            // under UnitTest, CatalogImport or SiteImport folders get template and
                            // application-name updates as well. Other app.config files get only
                            // the license path.
                            if (cfgFileName.Contains("UnitTest") || cfgFileName.Contains("CatalogImport") || cfgFileName.Contains("SiteImport"))
                                uTypesPerFile = new[] { UserPropertyType.LicenseStoragePath, UserPropertyType.TemplatePath, UserPropertyType.ApplicationNameGeneric };
                            else
                                uTypesPerFile = new[] { UserPropertyType.LicenseStoragePath };
                            break;
                        }

                    case ConfigFileType.ConnectionString:
                        {
                            uTypesPerFile = new[] { UserPropertyType.DataConnectionMainString };
                            break;
                        }

					case ConfigFileType.ConnectionStringSansApp:
                        {
                            uTypesPerFile = new[] { UserPropertyType.DataConnectionMainStringSansApp };
                            break;
                        }

                    case ConfigFileType.EcfApp:
                        {
                            uTypesPerFile = new[] { UserPropertyType.ApplicationNameEcfApp };
                            break;
                        }

                    case ConfigFileType.LibraryStorage:
                        {
                            uTypesPerFile = new[] { UserPropertyType.StorageBasePath, UserPropertyType.PublicStorageBasePath };
                            break;
                        }

                    case ConfigFileType.License:
                    case ConfigFileType.LicenseVshost:
                        {
                            uTypesPerFile = new[] { UserPropertyType.LicenseStoragePath };
                            break;
                        }

                    case ConfigFileType.MediachaseSearch:
                        {
                            // "UnitTests" is matched with the trailing s and is case-sensitive.
                            // Any other folder name gets the local index path.
                            if (cfgFileName.Contains("UnitTests"))       //only UnitTest project uses UNC
                                uTypesPerFile = new[] { UserPropertyType.SearchIndexPathUnc };
                            else
                                uTypesPerFile = new[] { UserPropertyType.SearchIndexPath };
                            break;
                        }

                    case ConfigFileType.QuartzService:
                        {
                            uTypesPerFile = new[] { UserPropertyType.LicenseStoragePath, UserPropertyType.TemplatePath, UserPropertyType.ApplicationNameGeneric };
                            break;
                        }

                    case ConfigFileType.Web:
                        {
                            //generic necessary
                            uTypesPerFile = new[] 
                            { 
                                UserPropertyType.LicenseStoragePath, 
                                UserPropertyType.TemplatePath, 
                                UserPropertyType.ApplicationNameGeneric
                            };

                            //should only be true for tfs-managed test cases
                            if (customErrorOff)
                            {
                                // The XmlUpdate object only holds the file name, XPath and value.
                                // The write itself is done by XmlUpdateCopy. This write is saved
                                // before updateXmls runs, and each later write reloads the file,
                                // so this edit is kept.
                                MSBuild.Community.Tasks.XmlUpdate up = new MSBuild.Community.Tasks.XmlUpdate();
                                up.XmlFileName = cfgFileName;
                                up.XPath = "configuration/system.web/customErrors/@mode";
                                up.Value = "Off";
                                XmlUpdateCopy(up.XmlFileName, "", "", up.XPath,  up.Value);
                            }
                            
                            break;
                        }
                                                
                    // Every ConfigFileType member has its own case, so this only catches an int
                    // outside the enum. The throw also lets the compiler treat uTypesPerFile as
                    // always assigned at the call below.
                    default:
                        Console.WriteLine("File not of a config file type defined!!");
                        throw new Exception();
                    }

                updateXmls(cfgFileName, uTypesPerFile);
            }
        }

        /// <summary>
        /// Sets the read-only bit back on each collected file and keeps its other attributes. It
        /// depends on _configFileNames having been filled.
        /// </summary>
        private void setConfigFilesReadOnly(String RootPath)
        {
            foreach (string fName in _configFileNames)
            {
                File.SetAttributes(fName, File.GetAttributes(fName) | FileAttributes.ReadOnly);
            }
        }

        /// <summary>
        /// Each property becomes one or more XmlUpdateCopy calls, and each call reloads and saves
        /// configFile. Edits therefore build up in the file, one save at a time. The XPaths are
        /// relative to the document, so their first step must match the file's root element. If
        /// nothing matches, the file is still rewritten, with no value changed.
        /// </summary>
        private void updateXmls(string configFile, UserPropertyType[] userProperties)
        {
            foreach (UserPropertyType userPropertyType in userProperties)
            {
                MSBuild.Community.Tasks.XmlUpdate up = new MSBuild.Community.Tasks.XmlUpdate();
                up.XmlFileName = configFile;

                switch (userPropertyType)
                {
                    case UserPropertyType.DataConnectionMainString:
                        {
                            // Matches files whose root element is connectionStrings. Only the
                            // entry named EcfSqlConnection is changed.
                            up.XPath = "connectionStrings/add[@name = 'EcfSqlConnection']/@connectionString";
                            up.Value = dbConnectionMain;
                            break;
                        }
					
					case UserPropertyType.DataConnectionMainStringSansApp:
                        {
                            up.XPath = "connectionStrings/add[@name = 'EcfSqlConnection']/@connectionString";
                            up.Value = dbConnectionMainSansApp;
                            break;
                        }
					
                    case UserPropertyType.ApplicationNameEcfApp:
                        {
                            up.XPath = "Application/@defaultApplicationName";
                            up.Value = applicationName;
                            break;
                        }

                    case UserPropertyType.ApplicationNameGeneric:
                        {
                            // All seven XPaths get the same applicationName. A file missing some
                            // of these sections just has no matches for them.
                            string[] xpaths = new[]
                                {
                                    "configuration/CommerceFramework/Application/@defaultApplicationName",
                                    "configuration/FrameworkProviders/dataService/providers/add[@name = 'SqlDataProvider']/@applicationName",
                                    "configuration/FrameworkProviders/imageService/providers/add[@name = 'FileImageProvider']/@applicationName",
                                    "configuration/FrameworkProviders/imageService/providers/add[@name = 'HandlerImageProvider']/@applicationName",
                                    "configuration/FrameworkProviders/templateService/providers/add[@name = 'XslTemplateProvider']/@applicationName",
									"configuration/system.web/membership/providers/add[@connectionStringName = 'EcfSqlConnection']/@applicationName",
									"configuration/system.web/roleManager/providers/add[@connectionStringName = 'EcfSqlConnection']/@applicationName"
                                };
                            foreach (string xpath in xpaths)
                            {
                                up.XPath = xpath;
                                up.Value = applicationName;
                                XmlUpdateCopy(up.XmlFileName, "","",up.XPath, up.Value);
                            }
                            // Each XPath has already been written inside the loop. continue skips
                            // the single write at the bottom of the loop, which would otherwise
                            // write the last XPath a second time.
                            continue;
                        }

                    case UserPropertyType.LicenseStoragePath:
                        {
                            up.XPath = "configuration/mediachase.license/licenseProvider/providers/add[@name = 'fileProvider']/@storagePath";
                            up.Value = licenseStoragePath;
                            break;
                        }

                    case UserPropertyType.PublicStorageBasePath:
                        {
                            up.XPath = "BusinessFoundationSettings/blobConfiguration/storageProvider/providers/add[@name = 'PublicDiskBlobStorageProvider']/@basePath";
                            up.Value = publicStorageBasePath;
                            break;
                        }

                    case UserPropertyType.StorageBasePath:
                        {
                            up.XPath = "BusinessFoundationSettings/blobConfiguration/storageProvider/providers/add[@name = 'DiskBlobStorageProvider']/@basePath";
                            up.Value = storageBasePath;
                            break;
                        }

                    case UserPropertyType.SearchIndexPath:
                    case UserPropertyType.SearchIndexPathUnc:
                        {
                            string[] xpaths = new[]
                                {
                                    "Mediachase.Search/Indexers/add[@name = 'CatalogEntryIndexer']/@basePath",
                                    "Mediachase.Search/SearchProviders/providers/add[@name = 'LuceneSearchProvider']/@storage",
                                    "Mediachase.Search/Indexers/@basePath"
                                };

                            foreach (string xpath in xpaths)
                            {
                                up.XPath = xpath;
                                // Both members share this block. The member picks the value, so
                                // SearchIndexPathUnc writes searchIndexPathUnc to the same three
                                // attributes.
                                up.Value = (userPropertyType == UserPropertyType.SearchIndexPath) ? searchIndexPath : searchIndexPathUnc;
                                XmlUpdateCopy(configFile, "", "", up.XPath, up.Value);
                            }                            
                            // As with the application name, continue skips the write after the
                            // switch.
                            continue;
                        }

                    case UserPropertyType.TemplatePath:
                        {
                            up.XPath = "configuration/FrameworkProviders/templateService/providers/add[@name = 'XslTemplateProvider']/@templateSource";
                            up.Value = templatePath;
                            break;
                        }

                    // Update only passes members that have a case here, so this guards against a
                    // value outside the enum.
                    default:
                        Console.WriteLine("Undefined user property that shouldn't be!!");
                        throw new Exception();
                }

                // Reached only by cases that end in break, that is, properties with exactly one
                // XPath.
                XmlUpdateCopy(up.XmlFileName, "", "", up.XPath,  up.Value);
            }
        }

        /// <summary>
        /// Maps a lower-cased file name to a ConfigFileType as int. For example, "Web.Config"
        /// becomes Web, and any name not listed gives -1.
        /// </summary>
        private int getConfigType(string configFile)
        {
            // The name is taken with the platform's own separators, so it works on Windows and elsewhere.
            string fName = Path.GetFileName(configFile);

            switch (fName.ToLower())
            {
                case "connectionstrings.config":
				case "connectionstringssiteimport.config":
                case "connectionstringscatalogimport.config":
                    {
                        // Connection string files whose full path contains "Quartz" or "License"
                        // (case-sensitive) get the variant without Application Name. All other
                        // connection string files get the full string.
                        return (configFile.Contains("Quartz") || configFile.Contains("License")) ? (int)ConfigFileType.ConnectionStringSansApp : (int)ConfigFileType.ConnectionString;
                    }

                case "mediachase.quartz.server.service.exe.config":
                    {
                        return (int)ConfigFileType.QuartzService;
                    }

                case "baf.config":
                    {
                        return (int)ConfigFileType.LibraryStorage;
                    }

                case "mediachase.search.config":
                    {
                        return (int)ConfigFileType.MediachaseSearch;
                    }

                case "app.config":
                // The two import tools' exe configs are treated like app.config. Update then gives
                // them the longer property list because their paths contain CatalogImport or
                // SiteImport.
                case "siteimport.exe.config":
                case "catalogimport.exe.config":
                    {
                        return (int)ConfigFileType.App;
                    }

                case "ecf.app.config":
                    {
                        return (int)ConfigFileType.EcfApp;
                    }

                case "web.config":
                    {
                        return (int)ConfigFileType.Web;
                    }

                case "licensemanager.exe.config":
                    {
                        return (int)ConfigFileType.License;
                    }

                case "licensemanager.vshost.exe.config":
                    {
                        return (int)ConfigFileType.LicenseVshost;
                    }
                default:
                    Console.WriteLine("Config file type {0}... where'd YOU come from?", fName);
                    return -1;
            }
        }

        /// <summary>
        /// Loads UserProperties.xml, fills the fields, then builds dbConnectionMain and
        /// dbConnectionMainSansApp. A later element with the same name overwrites an earlier one.
        /// </summary>
        private void setUserProperties()
        {
            XmlDocument propDoc = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities that the file may
            // reference.
            propDoc.XmlResolver = null;
            propDoc.Load("UserProperties.xml");

            XmlNodeList propNodes;
            XmlNode root = propDoc.DocumentElement;
            // Only direct children of the root element are read. Nested elements are never
            // visited.
            propNodes = root.ChildNodes;

            for (int i = 0; i < propNodes.Count; i++)
            {
                switch (propNodes[i].Name)
                {
                    case "DataSource":
                        {
                            this.dataSource = propNodes[i].InnerText;
                            break;
                        }
                    case "DBMain":
                        {
                            this.catalogMain = propNodes[i].InnerText;
                            break;
                        }
                    case "SqlUserId":
                        {
                            this.sqlUserId = propNodes[i].InnerText;
                            break;
                        }
                    case "SqlUserPassword":
                        {
                            this.sqlUserPassword = propNodes[i].InnerText;
                            break;
                        }
                    case "ApplicationName":
                    // Both element names fill applicationName, so a file may use either one.
                    case "AppNameConnectionString":     //oldname kept for compatability with gated checkins, etc...
                        {
                            this.applicationName = propNodes[i].InnerText;
                            break;
                        }
                    case "StorageBasePath":
                        {
                            this.storageBasePath = propNodes[i].InnerText;
                            break;
                        }
                    case "PublicStorageBasePath":
                        {
                            this.publicStorageBasePath = propNodes[i].InnerText;
                            break;
                        }
                    case "SearchIndexPath":
                        {
                            this.searchIndexPath = propNodes[i].InnerText;
                            break;
                        }
                    case "SearchIndexPathUnc":
                        {
                            this.searchIndexPathUnc = propNodes[i].InnerText;
                            break;
                        }
                    case "TemplatePath":
                        {
                            this.templatePath = propNodes[i].InnerText;
                            break;
                        }
                    case "LicenseStoragePath":
                        {
                            this.licenseStoragePath = propNodes[i].InnerText;
                            break;
                        }
                    case "TempStoragePath":
                        {
                            this.tempStoragePath = propNodes[i].InnerText;
                            break;
                        }
                    case "#comment":    //ignore it
                        {
                            break;
                        }
                    // Any unrecognised child, including a text node placed directly under the
                    // root, stops the whole run before any config file is written.
                    default:
                        {
                            Console.WriteLine("Invalid user property!!");
                            throw new Exception();
                        }
                }
            }

            // The template's placeholder words are replaced one by one with the field values. For
            // example, DataSource=db1, DBMain=Main, SqlUserId=u, SqlUserPassword=pw,
            // ApplicationName=Shop gives "Data Source=db1;Initial Catalog=Main;User
            // ID=u;Password=pw;Application Name=Shop".
            string main = @"Data Source=DataSource;Initial Catalog=CatalogToReplace;User ID=SqlUserId;Password=SqlUserPassword;Application Name=AppNameConnectionString";
            main = main.Replace("DataSource", this.dataSource);
            main = main.Replace("SqlUserId", this.sqlUserId);
            main = main.Replace("SqlUserPassword", this.sqlUserPassword);
            main = main.Replace("AppNameConnectionString", this.applicationName);
            this.dbConnectionMain = main.Replace("CatalogToReplace", this.catalogMain);
            // Cuts everything from ";Application Name" on. The example becomes "Data
            // Source=db1;Initial Catalog=Main;User ID=u;Password=pw".
            this.dbConnectionMainSansApp = dbConnectionMain.Remove(dbConnectionMain.IndexOf(";Application Name"));
			
			//added to allow for windows authentication through our configured scripts
			if (this.sqlUserId == null || this.sqlUserId == "" || this.sqlUserPassword == null || this.sqlUserPassword == "")
            {
				// This runs when the user id or password is empty or missing. Both strings are
				// then rebuilt with integrated security, replacing the ones built above.
				SqlConnectionStringBuilder sqlConnectionStringBuilder = 
				new SqlConnectionStringBuilder(); 
 
				sqlConnectionStringBuilder.DataSource = this.dataSource; 
				sqlConnectionStringBuilder.IntegratedSecurity = true; 
				sqlConnectionStringBuilder.InitialCatalog = this.catalogMain;
				// Read before ApplicationName is set, so this string lacks it. The next two lines
				// add it for dbConnectionMain only.
				this.dbConnectionMainSansApp = sqlConnectionStringBuilder.ConnectionString;
				sqlConnectionStringBuilder.ApplicationName = this.applicationName;
				this.dbConnectionMain = sqlConnectionStringBuilder.ConnectionString;
			}
		}

        //updated version of command in accompanying .targets file
        private void XmlUpdateCopy(string _xmlFileName, string _namespace, string _prefix, string _xpath, string _value)
        {
            // Any failure to load, match or save is printed. The run then continues with the
            // next XPath or file, and the exit code reports it.
            try
            {
                // Every call reloads the file from disk, so it sees the saves of earlier calls on
                // the same file.
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(_xmlFileName);
                XPathNavigator navigator = doc.CreateNavigator();
                XmlNamespaceManager ns = new XmlNamespaceManager(navigator.NameTable);
                // The mapping is added only when both prefix and namespace are given. Every caller
                // passes empty strings, so XPaths here use no prefixes.
                if (!String.IsNullOrEmpty(_prefix) && !String.IsNullOrEmpty(_namespace))
                {
                    ns.AddNamespace(_prefix, _namespace);
                }
                XPathExpression expr = XPathExpression.Compile(_xpath, ns);
                XPathNodeIterator iterator = navigator.Select(expr);
                // Logs once per XPath, and only when at least one node matched.
                if (iterator.Count > 0)
                {
                    // Values for connectionString attributes are masked in the log, so user ids
                    // and passwords are not printed.
                    string shownValue = _xpath.Contains("@connectionString") ? "********" : _value;
                    Console.WriteLine("Updating node attribute \"{0}\" \n\t\t in {1} \n\t\t using \"{2}\"", _xpath, _xmlFileName, shownValue);
                }
                while (iterator.MoveNext()) iterator.Current.SetValue(_value);
                // The file is always rewritten, even with no match, using indentation and UTF-8.
                // With Encoding.UTF8 the writer emits a byte order mark.
                using (XmlTextWriter writer = new XmlTextWriter(_xmlFileName, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;

                    doc.Save(writer);
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // ExitCode is never set back to 0, so one failure anywhere makes the whole process
                // end with 1.
                Environment.ExitCode = 1;
            }
        }

        //gets all files in old .net 2 method that is O(n) by directories
        private List<string> GetFilesRecursive(string rootDirectory)
        {
            // Store results in the file results list.
            List<string> result = new List<string>();

            // Store a stack of our directories.
            Stack<string> stack = new Stack<string>();

            // Add initial directory.
            stack.Push(rootDirectory);

            // Continue while there are directories to process
            while (stack.Count > 0)
            {
                // Get top directory
                string dir = stack.Pop();

                // Subdirectories are pushed after the files are added and then popped
                // last-in-first-out. The last directory listed is therefore searched first.
                try
                {
                    // Add all files at this directory to the result List.
                    result.AddRange(Directory.GetFiles(dir, "*.*"));

                    // Add all directories at this directory.
                    foreach (string dn in Directory.GetDirectories(dir))
                    {
                        // Each directory is pushed once when it is listed, and the loop ends when
                        // every one has been popped.
                        stack.Push(dn);
                    }
                }
                catch
                {
                    // Could not open the directory
                }
            }
            // A directory that cannot be read adds nothing, and neither does any folder below it.
            // If only its subfolder listing fails, its own files are still included.
            return result;
        }
    }
}
