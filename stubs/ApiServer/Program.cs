// Replacement for the app's remote REST API (APIHelper / APIEndPointHelper), for local runs and tests only.
using System;
using System.IO;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace ApiServer
{
    /// <summary>
    /// Serves the endpoints under /api/ on 127.0.0.1 only. Run: dotnet run --project stubs/ApiServer -- --urls
    /// http://127.0.0.1:PORT (or env APISERVER_PORT). Data is kept in memory, and in APISERVER_DATA_DIR/data.json when
    /// that env var is set.
    /// </summary>
    public static class ApiServerHost
    {
        public const int DefaultPort = 5080;

        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            PropertyNameCaseInsensitive = true,
            NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowReadingFromString,
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        };

        /// <summary>
        /// The data of the server started last, for tests that check what reached the server (read inside its Lock).
        /// </summary>
        public static Store LastStore { get; private set; }

        public static int Main(string[] args)
        {
            string urls = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length)
                {
                    urls = args[i + 1];
                }
                else if (args[i].StartsWith("--urls="))
                {
                    urls = args[i].Substring("--urls=".Length);
                }
            }
            if (string.IsNullOrEmpty(urls))
            {
                urls = Environment.GetEnvironmentVariable("ASPNETCORE_URLS");
            }
            if (string.IsNullOrEmpty(urls))
            {
                string port = Environment.GetEnvironmentVariable("APISERVER_PORT");
                urls = "http://127.0.0.1:" + (string.IsNullOrEmpty(port) ? DefaultPort.ToString() : port);
            }
            foreach (string url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri) || uri.Host != "127.0.0.1")
                {
                    Console.Error.WriteLine("ApiServer binds to 127.0.0.1 only, not: " + url);
                    return 2;
                }
            }
            WebApplication app = Build(urls, Environment.GetEnvironmentVariable("APISERVER_DATA_DIR"));
            app.Start();
            Console.WriteLine("ApiServer listening on " + string.Join(", ", app.Urls) + "/api/");
            app.WaitForShutdown();
            return 0;
        }

        /// <summary>
        /// Starts the server in-process on http://127.0.0.1:port (data dir from env APISERVER_DATA_DIR, in memory when
        /// unset). Stop it with StopAsync or Dispose.
        /// </summary>
        public static WebApplication Start(int port)
        {
            return Start(port, Environment.GetEnvironmentVariable("APISERVER_DATA_DIR"));
        }

        /// <summary>
        /// As Start(port), with an explicit data folder (null keeps everything in memory).
        /// </summary>
        public static WebApplication Start(int port, string dataDir)
        {
            WebApplication app = Build("http://127.0.0.1:" + port, dataDir);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static WebApplication Build(string urls, string dataDir)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = new string[0],
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.WebHost.UseUrls(urls);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            WebApplication app = builder.Build();
            Store store = new Store(dataDir, JsonOptions);
            LastStore = store;
            new Api(store, LoadCatalogue()).Map(app.MapGroup("/api"));
            return app;
        }

        static Catalogue LoadCatalogue()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "catalogue.json");
            if (!File.Exists(path))
            {
                path = Path.Combine(Path.GetDirectoryName(typeof(ApiServerHost).Assembly.Location) ?? "", "catalogue.json");
            }
            return JsonSerializer.Deserialize<Catalogue>(File.ReadAllText(path), JsonOptions);
        }
    }
}
