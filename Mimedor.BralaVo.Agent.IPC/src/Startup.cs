/*
 * Configures the IPC server's services and request pipeline. Services include Serilog from
 * configuration, controllers, and SignalR with long timeouts and unbounded buffers. It also sets a
 * large request body limit, installs a caching file system, and registers application settings in
 * Unity. Each request passes through routing, the secret check and version capture before reaching
 * controllers or the WebSocket-only event hub.
 */
using System;
using Mimedor.BralaVo.Agent;
using Mimedor.BralaVo.Agent.IPC.Middleware;
using Mimedor.BralaVo.Agent.Persistence;
using Mimedor.BralaVo.Agent.Services;
using Mimedor.BralaVo.Agent.Unity;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Unity;

namespace Mimedor.BralaVo.Agent.IPC
{
    public class Startup
    {
        public Startup(IConfiguration configuration, IWebHostEnvironment env)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Runs first so the static logger is replaced before later setup logs anything.
            ConfigureLogging(Configuration);

            services.AddControllers();
            services.AddSignalR(options =>
            {
                // Ten minutes for both, so slow or paused clients are not dropped quickly.
                options.ClientTimeoutInterval = TimeSpan.FromMinutes(10);
                options.HandshakeTimeout = TimeSpan.FromMinutes(10);
                // Together with AllowStatefulReconnects on the hub, this lets a reconnecting
                // client replay buffered messages without a size cap.
                options.StatefulReconnectBufferSize = long.MaxValue;
            });
            services.Configure<Microsoft.AspNetCore.Server.Kestrel.Core.KestrelServerOptions>(options =>
            {
                // About 2 GiB, which lets large invoke and event bodies through.
                options.Limits.MaxRequestBodySize = int.MaxValue;
            });
            
            // Replaces the global file system only when it is not already caching, so an existing
            // cache instance is kept.
            if (FileSystem.Instance is not CachingFileSystem)
            {
                FileSystem.Instance = new CachingFileSystem();
            }
            // Code that resolves from Unity, such as the controller's services, can get the bound
            // ApplicationSettings this way.
            UnityConfig.GetConfiguredContainer().RegisterInstance(Configuration.GetSection("ApplicationSettings")
                .Get<ApplicationSettings>());
            
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            
            app.UseRouting();
            // Order matters: the secret check runs before version capture, so a rejected request
            // never sets the client version. Both run before any endpoint.
            app.UseIpcSecretSecurity();
            app.UseConfigureVersionMiddleware();
            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
                endpoints.MapHub<Hubs.IpcEventAggregatorHub>("/hubs/ipc-event-aggregator", options =>
                {
                    options.AllowStatefulReconnects = true;
                    options.ApplicationMaxBufferSize = long.MaxValue;
                    options.TransportSendTimeout = TimeSpan.FromMinutes(10);
                    options.TransportMaxBufferSize = long.MaxValue;
                    // Only WebSockets is allowed; clients using other transports cannot connect.
                    options.Transports = Microsoft.AspNetCore.Http.Connections.HttpTransportType.WebSockets;
                });
            });
        }
        
        private void ConfigureLogging(IConfiguration configuration)
        {
            // Replaces the process-wide static logger with one built from the Serilog section of
            // configuration.
            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(configuration)
                .CreateLogger();
        }
    }
}
