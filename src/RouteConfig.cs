/*
 * Defines URL routing: .axd handler requests bypass MVC, and every other path maps to
 * controller/action/id.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace ValraVik
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapRoute(
                "Default", // Route name
                "{controller}/{action}/{id}", // URL with parameters
                new { controller = "Login", action = "LoginDetail", id = UrlParameter.Optional } // Parameter defaults
            );

        }
    }
}
