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
            var i = Thread.CurrentPrincipal.Identity;
            if (i == null && HttpContext.Current != null)
            {
                Logger.Debug("Try to use current user identity");
                i = HttpContext.Current.User.Identity;
            }
            if (i == null || !i.IsAuthenticated)
            {
                return false;
            }

            return true;
        }
    }

}
