/*
 * Admits a request only when an authenticated identity is found. The identity comes from the
 * thread principal or, only when that identity is null, from the current ASP.NET context user.
 */
using System.Security.Principal;
using System.Threading;
using System.Web;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using NLog;

namespace Lanletec.Core.Server.Administration
{
    public class AuthorizeVerifiedUsersAttribute : AuthorizeAttribute
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            var identity = Thread.CurrentPrincipal.Identity;
            if (identity == null && HttpContext.Current != null)
            {
                Logger.Debug("Try to use current user identity");
                identity = HttpContext.Current.User.Identity;
            }
            if (identity == null || !identity.IsAuthenticated)
            {
                // An unauthenticated caller gets Web API's standard unauthorized response.
                return false;
            }

            return true;
        }
    }

}
