//Deals with IIs.
using System;
using System.Linq;
using System.DirectoryServices;

namespace Mediachase.EcfConfiguration
{
	class IIsHelper
	{

		//class used to operate IIs
		public static string CreateVDir(string WebSite, string VDirName, string Path, bool RootDir, bool chkRead, bool chkWrite, bool chkExecute, bool chkScript, bool chkAuth, int webSiteNum)
		{

			// Collects the messages from failed deletes below, followed by the success line, so a
			// failed delete is reported in the returned text instead of being thrown.
			string status = string.Empty;

			var appIsolatedSchema = new DirectoryEntry("IIS://localhost/Schema/AppIsolated");

			// A Syntax of BOOLEAN on the AppIsolated schema is treated as the older metabase;
			// there AspEnableParentPaths is not set, and CreateApplication calls AppCreate instead
			// of AppCreate2.
			bool isOlderMetabase = appIsolatedSchema.Properties["Syntax"].Value.ToString().ToUpper() == "BOOLEAN";

			//Create objects for rootdir and newly created folder
			DirectoryEntry rootVDir = new DirectoryEntry("IIS://localhost/W3SVC/" + webSiteNum + "/Root");
			DirectoryEntry newVDir;

			// An existing child with the same name is deleted so the Add below can create it
			// fresh; when RootDir is true the site root itself is configured and nothing is
			// deleted.
			if (!RootDir)
			{
				//loop through all folders in root 
				//and delete virtual folder if it already exists.
				foreach (DirectoryEntry vDir in rootVDir.Children)
				{
					if (vDir.Name == VDirName)
					{
						try
						{
							// Delete takes the child's schema class and its name, so a child of
							// any type with that name is removed.
							rootVDir.Invoke("Delete", new String[] { vDir.SchemaClassName, VDirName });
							rootVDir.CommitChanges();
						}
						catch (Exception ex)
						{
							status += ex.Message;
						}
					}
				}
			}

			if (!RootDir)
			{
				try
				{
					newVDir = rootVDir.Children.Add(VDirName, "IIsWebVirtualDir");
				}
				catch (Exception ex)
				{
					// If Add fails because the entry already exists, that entry is opened by path
					// and reconfigured; any other failure propagates to the caller.
					if (ex.Message.Contains("file already exist"))
						newVDir = new DirectoryEntry(string.Format("{0}/{1}", rootVDir.Path, VDirName));
					else
						throw ex;
				}
			}
			else
			{
				newVDir = rootVDir;
			}

			// Index 0 sets the first value of each property, on either the new child or the site
			// root.
			newVDir.Properties["AccessRead"][0] = chkRead;
			newVDir.Properties["AccessExecute"][0] = chkExecute;
			newVDir.Properties["AccessWrite"][0] = chkWrite;
			newVDir.Properties["AccessScript"][0] = chkScript;
			newVDir.Properties["AuthNTLM"][0] = chkAuth;

			newVDir.Properties["EnableDefaultDoc"][0] = true;
			newVDir.Properties["EnableDirBrowsing"][0] = false;
			newVDir.Properties["Path"][0] = Path;
			newVDir.Properties["AppFriendlyName"][0] = VDirName;

			if (!isOlderMetabase)
			{
				newVDir.Properties["AspEnableParentPaths"][0] = true;
			}

			// None of the property assignments above reach the metabase until this commit.
			newVDir.CommitChanges();

			status += "VRoot " + VDirName + " created!";

			return status;
		}

		// Creates an in-process application.
		public static void CreateApplication(string metabasePath, string vDirName)
		{
			DirectoryEntry newVDir = new DirectoryEntry(metabasePath);

			var appIsolatedSchema = new DirectoryEntry("IIS://localhost/Schema/AppIsolated");

			bool isOlderMetabase = appIsolatedSchema.Properties["Syntax"].Value.ToString().ToUpper() == "BOOLEAN";

			if (!isOlderMetabase)
			{
				// AppCreate2 with mode 2 creates a pooled application on newer metabases, while
				// AppCreate with 1 creates an in-process one on older metabases.
				newVDir.Invoke("AppCreate2", 2);
				newVDir.Properties["AppFriendlyName"][0] = vDirName;
				newVDir.CommitChanges();
			}
			else
			{
				newVDir.Invoke("AppCreate", 1);
				newVDir.CommitChanges();
			}
		}

		// Creates an application pool.
		public static void CreateAppPool(string metabasePath, string appPoolName)
		{
			// Print usage syntax.
			Console.WriteLine("\nCreating application pool named {0}/{1}:", metabasePath, appPoolName);
			// A path that does not end in /W3SVC/AppPools only prints a message and returns;
			// exceptions are printed and then rethrown.
			try
			{
				// Verify that the AppPools node was given.
				if (metabasePath.EndsWith("/W3SVC/AppPools"))
				{
					// Perform AppPool creation.
					DirectoryEntry newPool = new DirectoryEntry();
					DirectoryEntry appPools = new DirectoryEntry(metabasePath);
					bool exists = false;
					// Reusing a pool that already has this name lets repeated runs update it
					// instead of failing on Add.
					foreach (DirectoryEntry child in appPools.Children)
					{
						if (child.Name == appPoolName)
						{
							newPool = child;
							exists = true;
							break;
						}
					}
					// The pool is added only when the search found none; the identity settings
					// below apply in both cases.
					if (exists == false)
						newPool = appPools.Children.Add(appPoolName, "IIsApplicationPool");
					// Set the parameters on the new AppPool.
					newPool.Properties["AppPoolIdentityType"].Value = 2;
					newPool.Properties["WAMUserName"].Value = Environment.MachineName + "\\" + System.Security.Principal.WindowsIdentity.GetCurrent().Name;
					newPool.Properties["WAMUserName"].Value = "NT AUTHORITY\\NETWORK SERVICE";
					newPool.CommitChanges();
					Console.WriteLine(" Done.");
				}
				else
					Console.WriteLine(" Failed in CreateAppPool; application pools " +
						"can only be created in the */W3SVC/AppPools node.");
			}
			catch (Exception e)
			{
				Console.WriteLine("Failed in CreateAppPool with the following exception: \n"
					+ e.Message);
				throw e;
			}
		}


		// Associates an existing application with a new pool.
		public static void SetSiteToAppPool(string siteName, string appPoolName)
		{
			string metabasePath = "IIS://localhost/W3SVC";
			DirectoryEntry rootSite = new DirectoryEntry(metabasePath);
			bool poolAssigned = false;
			// Sites are matched by ServerComment, not by numeric id. Only the first matching site
			// whose AppPools list contains appPoolName is changed, and the outer loop then stops.
			// If no pool matches, the site is left unchanged.
			foreach (DirectoryEntry site in rootSite.Children)
			{
				if (!poolAssigned)
				{
					if (site.SchemaClassName == "IIsWebServer")
					{
						string name = site.Path;
						string comment = site.Properties["ServerComment"][0].ToString();
						if (comment.Equals(siteName))
						{
							DirectoryEntry siteRoot = new DirectoryEntry(name + "/ROOT");
							string oldpoolid = siteRoot.Properties["AppPoolId"][0].ToString();
							DirectoryEntry appPools = new DirectoryEntry(metabasePath + "/AppPools");
							foreach (DirectoryEntry pool in appPools.Children)
							{
								if (pool.Name.Equals(appPoolName))
								{
									siteRoot.Properties["AppPoolId"].Value = pool.Name;
									poolAssigned = true;
									siteRoot.CommitChanges();
									break;
								}
							}
							if (poolAssigned) { break; }

						}
					}
				}
			}

		}



		// Associates an existing virtual dir (or app) with a new pool.
		public static void SetVDirToAppPool(string metabasePath, string siteName, string appPoolName)
		{
			DirectoryEntry vDir = new DirectoryEntry(metabasePath);
			// Ensure that the appropriate schema is being used.
			if (vDir.SchemaClassName.EndsWith("VirtualDir"))
			{
				// AppCreate3 takes the mode (2, pooled), the pool name, and true to create that
				// pool if it is missing. It runs only when the entry's schema class ends with
				// VirtualDir; otherwise the method does nothing.
				vDir.Invoke("AppCreate3",
					new object[] { 2, appPoolName, true });
				vDir.Properties["AppIsolated"][0] = "2";
				Console.WriteLine(" Done.");
			}

		}
	}

}
