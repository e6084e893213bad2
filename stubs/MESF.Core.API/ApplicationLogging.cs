// Stand-in for the MES framework MESF.Core.API (the maker's own, not served here): its shared logger factory.
using Microsoft.Extensions.Logging;

namespace MESF.Core.API.Helpers
{
    /// <summary>
    /// The application's logger factory, set at start-up.
    /// </summary>
    public static class ApplicationLogging
    {
        public static ILoggerFactory LoggerFactory { get; set; }
    }
}
