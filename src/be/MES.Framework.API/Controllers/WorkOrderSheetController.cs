/*
 * Serves a GET endpoint that renders a PDF work order sheet for one shift and one asset. The
 * request runs through the injected service in a fixed order: asset lookup by name, shift
 * metadata, pending work orders for that asset and shift, area ids, then asset type classification
 * from the asset, its parent and those ids. Shift metadata, when present, feeds both the sheet's
 * header label and the file name. The PDF is rendered in memory and returned inline, and any
 * exception becomes a 500 response.
 */
using MES.Framework.API.Services.WorkOrderSheet;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using QuestPDF.Fluent;

namespace MES.Framework.API.Controllers;

[ApiController]
[Route("api/work-order-sheet")]
public class WorkOrderSheetController(
    IWorkOrderSheetService service,
    ILogger<WorkOrderSheetController> logger) : Controller
{
    private readonly IWorkOrderSheetService _service = service ?? throw new ArgumentNullException(nameof(service));
    private readonly ILogger<WorkOrderSheetController> _logger = logger ?? throw new ArgumentNullException(nameof(logger));

    [HttpGet("{shiftId:int}/{assetName}")]
    [ProducesResponseType(typeof(FileResult), 200)]
    [ProducesResponseType(typeof(string), 400)]
    [ProducesResponseType(typeof(string), 404)]
    [ProducesResponseType(typeof(string), 500)]
    public async Task<IActionResult> GenerateSheet(
        [FromRoute] int shiftId,
        [FromRoute] string assetName)
    {
        _logger.LogInformation("Generating work order sheet: shiftId={ShiftId}, asset={AssetName}", shiftId, assetName);

        try
        {
            // The int route constraint only guarantees an integer, so zero and negative ids are
            // rejected here before any service call.
            if (shiftId <= 0)
                return BadRequest("Invalid shiftId.");

            // Resolve asset by name
            var asset = await _service.ResolveAssetAsync(assetName);
            // Only a missing asset yields 404; a missing shift is tolerated and handled by the
            // fallback labels below.
            if (asset == null)
                return NotFound($"Asset '{assetName}' not found.");

            // Get shift metadata
            var shiftInfo = await _service.GetShiftInfoAsync(shiftId);

            // Fetch work orders
            var workOrders = await _service.GetPendingWorkOrdersAsync(asset.AssetId, shiftId);

            // Load area IDs
            var areaIds = await _service.LoadAreaIdsAsync();

            // Resolve asset type
            var assetType = _service.ResolveAssetType(asset.AssetId, asset.ParentAssetId, areaIds);

            // Build date/shift label
            var dateShiftLabel = shiftInfo.HasValue
                ? $"{shiftInfo.Value.Date:MM/dd/yyyy} | {shiftInfo.Value.ShiftType} - {shiftInfo.Value.Crew}"
                : $"Shift #{shiftId}";

            // Build PDF
            var pdfDoc = _service.BuildPdf(workOrders, asset.AssetName, dateShiftLabel, assetType);

            // Generate in-memory
            using var ms = new MemoryStream();
            pdfDoc.GeneratePdf(ms);
            ms.Position = 0;

            // Without shift metadata, asset "Press 4" gives "Press 4 - Work Orders.pdf".
            var fileName = shiftInfo.HasValue
                ? $"{asset.AssetName} - Work Orders - {shiftInfo.Value.Date:MM-dd-yyyy} {shiftInfo.Value.ShiftType}-{shiftInfo.Value.Crew}.pdf"
                : $"{asset.AssetName} - Work Orders.pdf";

            // "inline" asks the browser to display the PDF rather than save it, under the given
            // file name.
            Response.Headers["Content-Disposition"] = $"inline; filename={fileName}";
            return File(ms.ToArray(), "application/pdf");
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error generating work order sheet: shiftId={ShiftId}, asset={AssetName}", shiftId, assetName);
            // The exception message is sent back to the caller in the response body.
            return StatusCode(500, $"Error generating work order sheet: {ex.Message}");
        }
    }
}
