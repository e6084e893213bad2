/*
 * Configures the ASP.NET Core host. It registers the MESF framework services, the work order sheet
 * repository, PDF builder and service, and a default CORS policy. It then sets up logging and the
 * request pipeline. The runtime calls ConfigureServices before Configure, so these registrations
 * are in place before the pipeline is built.
 */
using MESF.Core.API.DependencyInjection;
using MESF.Core.API.Helpers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MES.Framework.API.Services.WorkOrderSheet;

namespace MES.Framework.API
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            // The host injects this configuration, and both ConfigureServices and Configure pass
            // it on to the MESF setup calls.
            Configuration = configuration;
        }

        public IConfiguration Configuration
        {
            get;
        }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // MESF
            MesfServices.InitializeMesfServices(services, Configuration);

            // WorkOrderSheet
            services.AddScoped<IWorkOrderSheetRepository, WorkOrderSheetRepository>();
            // Scoped registration gives one builder per request, which the work order sheet
            // service receives within that request.
            services.AddScoped<IWorkOrderSheetPdfBuilder, WorkOrderSheetPdfBuilder>();
            services.AddScoped<IWorkOrderSheetService, WorkOrderSheetService>();

            services.AddCors(options =>
            {
                options.AddDefaultPolicy(builder =>
                {
                    builder.SetIsOriginAllowed(_ => true)
                           .AllowAnyMethod()
                           .AllowAnyHeader()
                           .AllowCredentials();
                });
            });
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app,
            IWebHostEnvironment env,
            ILogger<Startup> logger,
            ILoggerFactory logFactory)
        {
            _logger = logger;
            // The shared logger factory is set before any later code logs through
            // ApplicationLogging.
            ApplicationLogging.LoggerFactory = logFactory;

            _logger.LogDebug("Starting Up Application");

            // CORS middleware is added before MESF routing so the default policy can apply to the
            // routed endpoints.
            app.UseCors();
            app.UseMesfRouting(Configuration, env);
        }

        /// <summary>
        /// This field is set only in Configure, so it is null before that method runs.
        /// </summary>
        private ILogger<Startup> _logger;
    }
}
