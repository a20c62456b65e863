/*
 * At startup, registers areas and routes and relaxes the anti-forgery identity checks. The session
 * start and end handlers do nothing.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using System.Web.SessionState;

namespace ValraVik
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();

            RouteConfig.RegisterRoutes(RouteTable.Routes);

            // Anti-forgery tokens are validated without the heuristic checks on the current user's
            // identity claims.
            System.Web.Helpers.AntiForgeryConfig.SuppressIdentityHeuristicChecks = true;
        }
        protected void Session_Start(Object sender, EventArgs e)
        {
        }
        protected void Session_End(Object sender, EventArgs e)
        {
        }

    }
}
