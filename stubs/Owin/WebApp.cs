// Stand-in for Microsoft.Owin.Hosting.WebApp (the OWIN self-host, not served here): an HttpListener on the url
// hands each request to System.Web.Http's HttpServer, built from the HttpConfiguration that the startup class
// gives UseWebApi, and writes its response back.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Dispatcher;
using Owin;

namespace Microsoft.Owin.Hosting
{
    /// <summary>
    /// Starts a web application on a url.
    /// </summary>
    public static class WebApp
    {
        /// <summary>
        /// Runs <typeparamref name="TStartup"/>'s Configuration(IAppBuilder) and serves it on <paramref name="url"/>
        /// until the returned object is disposed.
        /// </summary>
        public static IDisposable Start<TStartup>(string url)
        {
            var builder = new AppBuilder();
            var startup = Activator.CreateInstance<TStartup>();
            typeof(TStartup).GetMethod("Configuration", new[] { typeof(IAppBuilder) }).Invoke(startup, new object[] { builder });
            // The stub serves only the HttpConfiguration passed to UseWebApi, through its own
            // HttpListener loop, instead of building and running the OWIN pipeline that the Katana
            // host builds from the startup class.
            return new SelfHost(url, builder.WebApiConfiguration);
        }

        /// <summary>
        /// Web API's controller discovery, passing over the types that can't load: under Mono, those with a WPF field.
        /// </summary>
        private class LoadableControllerTypeResolver : DefaultHttpControllerTypeResolver
        {
            public LoadableControllerTypeResolver() : base(IsController)
            {
            }

            private static bool IsController(Type type)
            {
                try
                {
                    return type != null && type.IsClass && type.IsVisible && !type.IsAbstract && typeof(IHttpController).IsAssignableFrom(type)
                        && type.Name.EndsWith(DefaultHttpControllerSelector.ControllerSuffix, StringComparison.OrdinalIgnoreCase);
                }
                catch (TypeLoadException)
                {
                    return false;
                }
            }
        }

        private class AppBuilder : IAppBuilder
        {
            public HttpConfiguration WebApiConfiguration { get; set; }
        }

        private class SelfHost : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            private readonly HttpServer _server;
            private readonly HttpMessageInvoker _invoker;

            public SelfHost(string url, HttpConfiguration configuration)
            {
                // Unlike the real host, this overwrites the configuration's controller type
                // resolver, so the caller's HttpConfiguration is changed in place. The new
                // resolver applies the same test as Web API's default resolver but counts a type
                // that throws TypeLoadException as no controller.
                configuration.Services.Replace(typeof(IHttpControllerTypeResolver), new LoadableControllerTypeResolver());
                _server = new HttpServer(configuration);
                _invoker = new HttpMessageInvoker(_server, false);
                _listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
                _listener.Start();
                Task.Run(Listen);
            }

            private async Task Listen()
            {
                while (_listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await _listener.GetContextAsync().ConfigureAwait(false);
                    }
                    catch (Exception) when (!_listener.IsListening)
                    {
                        return;
                    }

                    _ = Task.Run(() => Handle(context));
                }
            }

            private async Task Handle(HttpListenerContext context)
            {
                var response = context.Response;
                try
                {
                    using (var request = ToRequestMessage(context.Request))
                    using (var answer = await _invoker.SendAsync(request, CancellationToken.None).ConfigureAwait(false))
                    {
                        response.StatusCode = (int)answer.StatusCode;
                        foreach (var header in answer.Headers.Concat(answer.Content?.Headers ?? Enumerable.Empty<System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.IEnumerable<string>>>()))
                        {
                            if (header.Key == "Content-Length")
                            {
                                continue;
                            }

                            if (header.Key == "Content-Type")
                            {
                                response.ContentType = string.Join(", ", header.Value);
                                continue;
                            }

                            response.Headers[header.Key] = string.Join(", ", header.Value);
                        }

                        if (answer.Content != null)
                        {
                            var body = await answer.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                            response.ContentLength64 = body.Length;
                            await response.OutputStream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
                        }
                    }
                }
                catch (Exception)
                {
                    response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }
                finally
                {
                    response.Close();
                }
            }

            private static HttpRequestMessage ToRequestMessage(HttpListenerRequest request)
            {
                var message = new HttpRequestMessage(new HttpMethod(request.HttpMethod), request.Url);
                if (request.HasEntityBody)
                {
                    message.Content = new StreamContent(request.InputStream);
                }

                foreach (string name in request.Headers)
                {
                    var values = request.Headers.GetValues(name);
                    if (!message.Headers.TryAddWithoutValidation(name, values))
                    {
                        message.Content?.Headers.TryAddWithoutValidation(name, values);
                    }
                }

                return message;
            }

            public void Dispose()
            {
                _listener.Close();
                _invoker.Dispose();
                _server.Dispose();
            }
        }
    }
}
