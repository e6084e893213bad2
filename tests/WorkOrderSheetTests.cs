/*
 * Integration tests that host the web API in memory through WebApplicationFactory, reseed the MES
 * tables before each test, and request the work-order-sheet endpoint. Each returned PDF is read
 * back to per-page text with PdfPig, so assertions can check headers, footers and card fields.
 * PdfPig joins a page's words with no separators, which is why the expected strings run words
 * together. Two tests go outside the in-memory host: one starts the built program as its own
 * process, and the other catches the log pushes on a local HttpListener that answers as Loki
 * would.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;
using UglyToad.PdfPig;
using Xunit;

// The tests share the stand-in database.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MES.Framework.API.Tests;

/// <summary>
/// The web API as the program joins itself (Program.CreateHostBuilder and Startup),
/// against the stand-in MES database with the rows that each test inserts first.
/// </summary>
public class WorkOrderSheetTests : IClassFixture<WebApplicationFactory<Program>>
{
    // Stations of each type, with their area ids; one pending work order a station of 100 pieces,
    // 30 to a bundle (FinishPcB for the saw, whose BundleCount says 50); eleven more on the weld line,
    // and one of another status and one of another shift that its sheet leaves out.
    private const string Rows = @"
        TRUNCATE DEL.Assets, MES.Shifts, UTL.Settings, FAB.WorkOrders;
        INSERT INTO UTL.Settings VALUES ('DefaultAreaId', '1'), ('SawsAreaId', '2'), ('WaxAreaId', '30'),
            ('PaintAreaId', '40'), ('PunchAreaId', '50'), ('ClipsAreaId', '6');
        INSERT INTO DEL.Assets VALUES (11, 'Weld Line 1', 1), (21, 'Saw 2', 2), (30, 'Wax Booth', NULL),
            (40, 'Paint Booth', NULL), (50, 'Punch Press', NULL), (61, 'Clip Cell', 6);
        INSERT INTO MES.Shifts VALUES (7, '2026-12-10', 'Day', 'A'), (8, '2026-12-10', 'Night', 'B');
        INSERT INTO FAB.WorkOrders (WorkOrderId, ShiftId, WorkOrderNumber, AssetId, Status, Quantity, BundleCount, FinishPcB)
            SELECT AssetId, 7, 'WO-S' || AssetId, AssetId, 'Pending', 100, CASE AssetId WHEN 21 THEN 50 ELSE 30 END, 30 FROM DEL.Assets;
        INSERT INTO FAB.WorkOrders (WorkOrderId, ShiftId, WorkOrderNumber, AssetId, Sequence, Status)
            SELECT 100 + g, 7, 'WO-' || (100 + g), 11, g, 'Pending' FROM generate_series(1, 11) g;
        INSERT INTO FAB.WorkOrders (WorkOrderId, ShiftId, WorkOrderNumber, AssetId, Status)
            VALUES (900, 7, 'WO-DONE', 11, 'Completed'), (901, 8, 'WO-NIGHT', 11, 'Pending');";

    private readonly WebApplicationFactory<Program> _factory;

    /// <summary>
    /// xUnit builds a new instance for every test, so the TRUNCATE and inserts run again before
    /// each one and no test sees rows left by another. The connection string comes from the
    /// factory's own configuration, so the seed goes to the same database that the hosted app
    /// reads.
    /// </summary>
    public WorkOrderSheetTests(WebApplicationFactory<Program> factory)
    {
        _factory = factory;
        using var connection = new NpgsqlConnection(
            factory.Services.GetRequiredService<IConfiguration>().GetConnectionString("MesDatabase"));
        connection.Open();
        using var command = new NpgsqlCommand(Rows, connection);
        command.ExecuteNonQuery();
    }

    [Fact]
    public async Task Start_RoutesTheControllerWithCorsForAnyOrigin()
    {
        // Shift 0 is refused with 400 and the text "Invalid shiftId."; the Origin header is sent
        // so the response carries CORS headers that echo that origin and allow credentials.
        var request = new HttpRequestMessage(HttpMethod.Get, "/api/work-order-sheet/0/weld-line-1");
        request.Headers.Add("Origin", "http://mes.test");

        var response = await _factory.CreateClient().SendAsync(request);

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Equal("Invalid shiftId.", await response.Content.ReadAsStringAsync());
        Assert.Equal("http://mes.test", response.Headers.GetValues("Access-Control-Allow-Origin").Single());
        Assert.Equal("true", response.Headers.GetValues("Access-Control-Allow-Credentials").Single());

        // Program.Main itself, where the environment overrides appsettings.json.
        var port = FreePort();
        // The double underscore in ConnectionStrings__MesDatabase maps to the
        // ConnectionStrings:MesDatabase key. Pointing it at port 1, where nothing listens, makes
        // the shift-7 request below fail with 500, which shows that the environment value won over
        // appsettings.json. Standard output is redirected so the test can wait for start-up.
        using var program = Process.Start(new ProcessStartInfo("dotnet", "MES.Framework.API.dll")
        {
            WorkingDirectory = AppContext.BaseDirectory,
            RedirectStandardOutput = true,
            Environment =
            {
                ["ASPNETCORE_URLS"] = $"http://localhost:{port}",
                ["ConnectionStrings__MesDatabase"] = "Host=localhost;Port=1;Database=mes;Username=mes;Password=mes",
            },
        });
        try
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(30));
            // Reads output lines until the host reports "Now listening on"; the token cancels the
            // read after 30 seconds.
            while (!(await program.StandardOutput.ReadLineAsync(timeout.Token)).Contains("Now listening on"))
            {
            }
            var sheet = await new HttpClient().GetAsync($"http://localhost:{port}/api/work-order-sheet/7/weld-line-1");
            Assert.Equal(HttpStatusCode.InternalServerError, sheet.StatusCode);
        }
        finally
        {
            // Killing the whole process tree in finally keeps the server from outliving a failed
            // assertion and holding the port.
            program.Kill(entireProcessTree: true);
        }
    }

    [Fact]
    public async Task Sheet_HoldsTheStationsPendingWorkOrdersOfTheShiftOverSeveralPages()
    {
        var (response, pages) = await GetSheetAsync(_factory, "7/weld-line-1");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("application/pdf", response.Content.Headers.ContentType.MediaType);
        Assert.Equal("inline; filename=Weld Line 1 - Work Orders - 12-10-2026 Day-A.pdf",
            response.Content.Headers.GetValues("Content-Disposition").Single());
        Assert.True(pages.Length > 1);
        Assert.All(pages, page => Assert.StartsWith("Weld Line 1Work Order Sheet12/10/2026 | Day - A", page));
        // The last page ends with its "n / total" footer, for example "2 / 2" when there are two
        // pages.
        Assert.EndsWith($"{pages.Length} / {pages.Length}", pages[^1]);

        var text = string.Concat(pages);
        foreach (var number in new[] { "S11" }.Concat(Enumerable.Range(101, 11).Select(n => n.ToString())))
            Assert.Contains($"Work Order # WO-{number}", text);
        // WO-DONE is left out for its status, WO-NIGHT for belonging to shift 8, and WO-S21 for
        // belonging to Saw 2.
        Assert.DoesNotContain("WO-DONE", text);
        Assert.DoesNotContain("WO-NIGHT", text);
        Assert.DoesNotContain("WO-S21", text);
    }

    /// <summary>
    /// With 100 pieces at 30 a bundle there are 4 bundles (3 full bundles and 10 pieces left over).
    /// The saw row also expects 4, so it must divide by FinishPcB (30) and not by BundleCount (50),
    /// which would give 2. The clip cell's card shows no bundle fields.
    /// </summary>
    [Theory]
    [InlineData("weld-line-1", "SECTION:PROGRAM:", "PIECES PER BUNDLE:30 pcs.Total Bundlesto Process:4AMOUNT TO PROCESS:100 pcs.")]
    [InlineData("saw-2", "SECTION:BOTTOM TOLERANCE:", "FINISH Pc.B:30 pcs.Total Bundlesto Process:4AMOUNT TO PROCESS:100 pcs.")]
    [InlineData("wax-booth", "SECTION:CLIP SIZE:", "PIECES PER BUNDLE:30 pcs.Total Bundlesto Process:4AMOUNT TO PROCESS:100 pcs.")]
    [InlineData("paint-booth", "SECTION:SQ. CUT / OR CLIP:", "PIECES PER BUNDLE:30 pcs.Total Bundlesto Process:4AMOUNT TO PROCESS:100 pcs.")]
    [InlineData("punch-press", "SECTION:GRADE:", "PIECES PER BUNDLE:30 pcs.Total Bundlesto Process:4AMOUNT TO PROCESS:100 pcs.")]
    [InlineData("clip-cell", "MATERIAL GRADE:HOLE PATTERN:HOLE GAGE:", "PUNCH PART #:BUTTON PART #:AMOUNT TO PROCESS:100 pcs.")]
    public async Task Sheet_LaysOutTheCardsOfEachStationType(string slug, string fieldRow, string bottom)
    {
        var (_, pages) = await GetSheetAsync(_factory, $"7/{slug}");

        Assert.Contains(fieldRow, pages[0]);
        Assert.Contains(bottom, pages[0]);
    }

    [Fact]
    public async Task Sheet_AnswersUnknownAssetUnknownShiftAndUnreachableDatabase()
    {
        var client = _factory.CreateClient();
        // A slug that matches no asset gives 404, and the message quotes the slug.
        var notFound = await client.GetAsync("/api/work-order-sheet/7/no-such-station");
        Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);
        Assert.Equal("Asset 'no-such-station' not found.", await notFound.Content.ReadAsStringAsync());

        // Shift 99 has no MES.Shifts row, yet the sheet still renders. Its header falls back to
        // "Shift #99" and its file name drops the date and shift part.
        var (unknownShift, pages) = await GetSheetAsync(_factory, "99/weld-line-1");
        Assert.Equal("inline; filename=Weld Line 1 - Work Orders.pdf", unknownShift.Content.Headers.GetValues("Content-Disposition").Single());
        Assert.StartsWith("Weld Line 1Work Order SheetShift #99", pages[0]);

        // The in-memory setting is added last and so overrides the configured connection string;
        // the unreachable database then yields 500 with the error prefix.
        using var offline = WithSetting("ConnectionStrings:MesDatabase", "Host=localhost;Port=1;Database=mes;Username=mes;Password=mes");
        var error = await offline.CreateClient().GetAsync("/api/work-order-sheet/7/weld-line-1");
        Assert.Equal(HttpStatusCode.InternalServerError, error.StatusCode);
        Assert.StartsWith("Error generating work order sheet: ", await error.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Logs_ArePushedToLokiLabelledWithTheApp()
    {
        var port = FreePort();
        using var factory = WithSetting("Serilog:LokiUrl", $"http://localhost:{port}");
        using var loki = new HttpListener();
        loki.Prefixes.Add($"http://localhost:{port}/");
        loki.Start();

        // The "loki-check" slug puts a recognisable word into the request's log lines; the
        // response itself is not checked.
        await factory.CreateClient().GetAsync("/api/work-order-sheet/0/loki-check");

        // One 30-second deadline covers every push received, not each push separately.
        var timeout = Task.Delay(TimeSpan.FromSeconds(30));
        string body;
        do
        {
            var next = loki.GetContextAsync();
            // Fails if the deadline finishes before the next push arrives.
            Assert.Same(next, await Task.WhenAny(next, timeout));
            var context = await next;
            Assert.Equal("/loki/api/v1/push", context.Request.Url.AbsolutePath);
            body = await new StreamReader(context.Request.InputStream).ReadToEndAsync();
            // A 2xx reply lets the sink's EnsureSuccessStatusCode pass, so it keeps pushing later
            // batches.
            context.Response.StatusCode = 204;
            context.Response.Close();
        }
        while (!body.Contains("loki-check"));
        // The sink serialises its label dictionary as the stream object, so the app label appears
        // here.
        Assert.Contains("{\"stream\":{\"app\":\"dorvator-fab-api\"}", body);
    }

    private static int FreePort()
    {
        // Port 0 asks the OS for any free loopback port; the probe is stopped so that the real
        // listener can take the port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Returns a derived factory owned and disposed by the caller. Its in-memory source is added
    /// after the app's own sources, so its key wins.
    /// </summary>
    private WebApplicationFactory<Program> WithSetting(string key, string value) =>
        _factory.WithWebHostBuilder(builder => builder.ConfigureAppConfiguration((_, config) =>
            config.AddInMemoryCollection(new Dictionary<string, string> { [key] = value })));

    /// <summary>
    /// Parses the body as a PDF whatever the status code, and returns each page's extracted text in
    /// page order.
    /// </summary>
    private static async Task<(HttpResponseMessage Response, string[] Pages)> GetSheetAsync(
        WebApplicationFactory<Program> factory, string path)
    {
        var response = await factory.CreateClient().GetAsync($"/api/work-order-sheet/{path}");
        using var pdf = PdfDocument.Open(await response.Content.ReadAsByteArrayAsync());
        return (response, pdf.GetPages().Select(page => page.Text).ToArray());
    }
}
