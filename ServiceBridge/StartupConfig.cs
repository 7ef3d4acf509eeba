/*
 * Sets up Web API on the OWIN pipeline: attribute routes are mapped first, then a conventional
 * fallback route, and the XML formatter is removed.
 */
using Owin;
using System.Web.Http;
using System.Web.Http.Routing;

namespace ServiceBridge
{
    public class StartupConfig
    {
        public void Configuration(IAppBuilder appBuilder)
        {
            var config = new HttpConfiguration();
            config.MapHttpAttributeRoutes();
            config.Routes.MapHttpRoute(name: "DefaultApi", routeTemplate: "api/{controller}/{id}", defaults: new { id = RouteParameter.Optional });
            // With XML gone, object responses are written as JSON even when the client asks for
            // XML.
            config.Formatters.Remove(config.Formatters.XmlFormatter);
            appBuilder.UseWebApi(config);
        }
    }
}
