// Stand-in for the commerce framework's application context: the current application is the one
// that the program's config names at configuration/CommerceFramework/Application/@defaultApplicationName.
using System;

namespace Mediachase.Commerce.Core
{
	public class AppContext
	{
		public static AppContext Current
		{
			get { return new AppContext(); }
		}

		public Guid ApplicationId
		{
			get { return Store.Open().CurrentApplicationId(); }
		}
	}
}
