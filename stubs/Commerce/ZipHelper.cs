// Stand-in for the commerce framework's zip helper; hands on to SharpZipLib.
using ICSharpCode.SharpZipLib.Zip;

namespace Mediachase.Commerce.Shared
{
	public static class ZipHelper
	{
		public static void ExtractZip(string zipPath, string folder)
		{
			new FastZip().ExtractZip(zipPath, folder, null);
		}
	}
}
