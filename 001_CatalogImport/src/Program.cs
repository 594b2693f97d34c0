/*
 * Imports one catalog archive from the command line: Main requires exactly one argument, and
 * ImportCatalog unpacks that archive into a fresh working folder, then passes its root
 * Catalog.xml, the current application id and the folder to the catalog importer.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;

using Mediachase.Commerce.Catalog.ImportExport;
using Mediachase.Commerce.Shared;
using Mediachase.Commerce.Core;


namespace CatalogImport
{
	class Program
	{
		static void Main(string[] args)
		{
			Console.WriteLine( String.Format( "Mediachase (R) Catalog Import Utility Version {0}.", Assembly.GetExecutingAssembly().GetName().Version ) );
			Console.WriteLine( String.Format( "Copyright (C) Mediachase LLC 2008. All rights reserved." ) );
			Console.WriteLine( "" );

			Console.WriteLine( "List of arguments: {0}", args.Length );

			Console.WriteLine( "List of arguments:" );
			for ( int index = 0; index < args.Length; index++ )
			{
				Console.WriteLine( "\tArgument {0}: {1}", index, args[index] );
			}
			Console.WriteLine( "" );

			// Any other argument count only prints a message and imports nothing.
			if ( args.Length == 1 )
			{
				try
				{
					ImportCatalog( args[ 0 ] );
				}
				catch ( Exception e )
				{
					throw new Exception( e.Message, e );
				}
			}
			else
			{
				Console.WriteLine( "Need proper parameters to import a catalog" );
			}
		}

		static void ImportCatalog( string catalogFilePath )
		{
			// Relative to the working directory; emptied first so files from an earlier run cannot
			// mix in.
			string tempFolder = "CatalogImport";

			if ( Directory.Exists( tempFolder ) )
				Directory.Delete( tempFolder, true );

			DirectoryInfo tempDirectory = Directory.CreateDirectory( tempFolder );

			// Drops the last four characters, e.g. Books.zip gives Books, for messages only; a
			// path under four characters makes Substring throw.
			string catalogFolder = catalogFilePath.Substring( 0, catalogFilePath.Length - 4 );
			Console.WriteLine( "Unzipping {0}.", catalogFolder );
			ZipHelper.ExtractZip( catalogFilePath, tempDirectory.FullName );
			Console.WriteLine( "Finished unzipping {0}.", catalogFolder );

			Console.WriteLine( "Importing catalog data from {0}.", catalogFolder );
			try
			{
				// FileMode.Open throws if the archive has no Catalog.xml at its root.
				using ( FileStream input = new FileStream( Path.Combine( tempDirectory.FullName, "Catalog.xml" ), FileMode.Open ) )
				{
					new CatalogImportExport().Import( input, AppContext.Current.ApplicationId, tempDirectory.FullName );
				}
			}
			catch ( Exception e )
			{
				throw new Exception( e.Message, e );
			}

			Console.WriteLine( "Successfully imported {0} catalog.", catalogFolder );
		}
	}
}
