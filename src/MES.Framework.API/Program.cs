/*
 * Works out the environment name, builds configuration from JSON files and environment variables,
 * and starts a console-only Serilog logger to cover startup. It then builds and runs the web host.
 * The host's own Serilog pipeline is built from host configuration and also writes to Grafana
 * Loki. Main returns 0 after a normal shutdown and 1 if building or running the host throws, and
 * it always flushes the logger on the way out.
 */
using System;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using MES.Framework.API;
using Serilog;
using Serilog.Exceptions;
using Serilog.Sinks.Grafana.Loki;

namespace MES.Framework.API
{
    public class Program
    {
        public static int Main(string[] args)
        {
            // Determine current environment
            var environment = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT");
            // An unset or empty value falls back to Development and is written back to the process
            // environment, so the host builder, which reads ASPNETCORE_ENVIRONMENT itself, uses
            // the same name as the JSON file chosen below.
            if (string.IsNullOrEmpty(environment))
            {
                environment = "Development";
                Environment.SetEnvironmentVariable("ASPNETCORE_ENVIRONMENT", environment);
            }

            // Build configuration
            var configuration = CreateConfiguration(environment);

            // Minimal console logger for early startup and errors
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Information)
                .Enrich.FromLogContext()
                .WriteTo.Console(
                    outputTemplate:
                        "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .CreateLogger();

            // Host construction, DI validation and the run loop all sit inside this block, so
            // their exceptions are logged as fatal by the console logger and become exit code 1.
            try
            {
                Log.Information("Starting web host");
                Log.Information("Current environment: " + environment);
                
                // Build and run the host
                var hostBuilder = CreateHostBuilder(args);
                hostBuilder
                    .ConfigureAppConfiguration((hostingContext, config) =>
                    {
                        // The separately built configuration is added after the default builder's
                        // own sources, so for any key both define, its value wins.
                        config.AddConfiguration(configuration);
                    });
                    
                // Run blocks until the host shuts down, so the return below is reached only after
                // a normal stop.
                hostBuilder.Build().Run();

                return 0;
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "Host terminated unexpectedly");
                return 1;
            }
            finally
            {
                // Flushes buffered events on both the success and failure paths before the process
                // exits.
                Log.CloseAndFlush();
            }
        }

        /// <summary>
        /// Later sources override earlier ones: the environment file overrides appsettings.json,
        /// and environment variables override both. For example, Serilog__LokiUrl set in the
        /// environment replaces Serilog:LokiUrl from JSON. Only the base file is required.
        /// </summary>
        private static IConfigurationRoot CreateConfiguration(string env)
        {
            return new ConfigurationBuilder()
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                .AddJsonFile($"appsettings.{env}.json", optional: true)
                .AddEnvironmentVariables()
                .Build();
        }

        /// <summary>
        /// Serilog is rebuilt from the host configuration and from DI-registered services, so the
        /// Serilog section controls levels and extra sinks. A Loki sink is always added, with its
        /// URL and login taken from Serilog:LokiUrl and Serilog:LokiCredentials and fixed fallbacks
        /// used when those keys are absent.
        /// </summary>
        public static IHostBuilder CreateHostBuilder(string[] args) =>
            Host.CreateDefaultBuilder(args)
                .UseSerilog((context, services, configuration) => configuration
                    .ReadFrom.Configuration(context.Configuration)
                    .ReadFrom.Services(services)
                    .Enrich.WithExceptionDetails()
                    .Enrich.WithClientIp()
                    .Enrich.WithMachineName()
                    .Enrich.FromLogContext()
                    .Enrich.WithProperty("Environment", context.HostingEnvironment.EnvironmentName)
                    .WriteTo.GrafanaLoki(
                        context.Configuration["Serilog:LokiUrl"] ?? "http://localhost:3100",
                        labels: new[] {
                            new Serilog.Sinks.Grafana.Loki.LokiLabel { Key = "app", Value = "dorvator-fab-api" }
                        },
                        credentials: new Serilog.Sinks.Grafana.Loki.LokiCredentials
                        {
                            Login = context.Configuration["Serilog:LokiCredentials:Login"] ?? string.Empty,
                            Password = context.Configuration["Serilog:LokiCredentials:Password"] ?? string.Empty
                        }
                    ))
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    // Service registration and the request pipeline are handed to Startup.
                    webBuilder.UseStartup<Startup>();
                });
    }
}
