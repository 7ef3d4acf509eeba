// Stand-in for Owin.IAppBuilder and the Web API OWIN adapter's UseWebApi (Owin, Microsoft.AspNet.WebApi.Owin),
// which aren't served here. The builder only keeps the HttpConfiguration that the startup class hands it;
// Microsoft.Owin.Hosting.WebApp (WebApp.cs beside it) hosts that configuration.
using System.Web.Http;

namespace Owin
{
    /// <summary>
    /// What a startup class configures.
    /// </summary>
    public interface IAppBuilder
    {
        /// <summary>The Web API configuration that requests go to.</summary>
        HttpConfiguration WebApiConfiguration { get; set; }
    }

    /// <summary>
    /// Web API on an <see cref="IAppBuilder"/>.
    /// </summary>
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder builder, HttpConfiguration configuration)
        {
            builder.WebApiConfiguration = configuration;
            return builder;
        }
    }
}
