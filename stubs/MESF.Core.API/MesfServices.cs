// Stand-in for the MES framework MESF.Core.API (the maker's own, not served here):
// the service registration and routing that Startup calls.
using MESF.Core.API.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace MESF.Core.API.DependencyInjection
{
    /// <summary>
    /// Registers the MES framework's services and routes the program's controllers.
    /// </summary>
    public static class MesfServices
    {
        public static void InitializeMesfServices(IServiceCollection services, IConfiguration configuration)
        {
            services.AddControllers();
            services.AddScoped<IExecutionService, ExecutionService>();
        }

        public static void UseMesfRouting(this IApplicationBuilder app, IConfiguration configuration, IWebHostEnvironment env)
        {
            app.UseRouting();
            app.UseEndpoints(endpoints => endpoints.MapControllers());
        }
    }
}
