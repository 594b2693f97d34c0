// Stand-in for the CMS security API: path access is ASP.NET's URL authorization for the current user.
using System.Security.Principal;
using System.Web;
using System.Web.Security;

namespace EPiServer.Security
{
	public class PrincipalInfo
	{
		readonly IPrincipal _principal;

		public PrincipalInfo(IPrincipal principal)
		{
			_principal = principal;
		}

		public static PrincipalInfo Current
		{
			get { return new PrincipalInfo(HttpContext.Current.User ?? new GenericPrincipal(new GenericIdentity(""), new string[0])); }
		}

		/// <summary>Tells whether the user may open the folder under the application root, asked for a page in it.</summary>
		public bool HasPathAccess(string path)
		{
			return UrlAuthorizationModule.CheckUrlAccessForPrincipal("~/" + path.Trim('/') + "/default.aspx", _principal, "GET");
		}
	}
}
