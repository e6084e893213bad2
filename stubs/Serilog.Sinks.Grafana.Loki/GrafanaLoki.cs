// Stand-in for Serilog.Sinks.Grafana.Loki (not served here): pushes the log events in batches
// to Loki's push API as its JSON body, one stream with the given labels.
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog.Sinks.Grafana.Loki
{
    /// <summary>
    /// A label of the stream that the events are pushed to.
    /// </summary>
    public class LokiLabel
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Basic-auth credentials of the Loki server; none are sent when Login is empty.
    /// </summary>
    public class LokiCredentials
    {
        public string Login { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// Adds the Grafana Loki sink to a logger configuration.
    /// </summary>
    public static class LoggerConfigurationGrafanaLokiExtensions
    {
        public static LoggerConfiguration GrafanaLoki(
            this LoggerSinkConfiguration sinkConfiguration,
            string uri,
            IEnumerable<LokiLabel> labels = null,
            LokiCredentials credentials = null)
        {
            return sinkConfiguration.Sink(new LokiSink(uri, labels, credentials), new BatchingOptions());
        }
    }

    internal class LokiSink : IBatchedLogEventSink
    {
        private readonly HttpClient _httpClient = new HttpClient();
        private readonly string _pushUri;
        private readonly Dictionary<string, string> _labels;

        public LokiSink(string uri, IEnumerable<LokiLabel> labels, LokiCredentials credentials)
        {
            _pushUri = uri.TrimEnd('/') + "/loki/api/v1/push";
            _labels = (labels ?? Enumerable.Empty<LokiLabel>()).ToDictionary(l => l.Key, l => l.Value);
            if (!string.IsNullOrEmpty(credentials?.Login))
            {
                var token = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{credentials.Login}:{credentials.Password}"));
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", token);
            }
        }

        public async Task EmitBatchAsync(IReadOnlyCollection<LogEvent> batch)
        {
            var values = batch.Select(e => new[]
            {
                ((e.Timestamp.UtcTicks - DateTime.UnixEpoch.Ticks) * 100).ToString(),
                $"[{e.Level}] {e.RenderMessage()}{(e.Exception != null ? Environment.NewLine + e.Exception : "")}"
            });
            var body = JsonSerializer.Serialize(new { streams = new[] { new { stream = _labels, values } } });

            using var response = await _httpClient.PostAsync(_pushUri, new StringContent(body, Encoding.UTF8, "application/json"));
            response.EnsureSuccessStatusCode();
        }
    }
}
