// Stand-in for the commerce framework's licence class. Its assembly carries no licence public key.
namespace Mediachase.Licensing
{
	public class CommerceFrameworkLicense
	{
	}
}
