using MES.Framework.API.Models.WorkOrderSheet;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Services.WorkOrderSheet;

/// <summary>
/// Orchestrates the work-order sheet: resolves the station asset from the URL
/// slug, determines its type from the area asset IDs, loads pending work
/// orders and builds a PDF.
/// </summary>
public interface IWorkOrderSheetService
{
    Task<AssetInfo?> ResolveAssetAsync(string assetSlug);

    Task<(DateTime Date, string ShiftType, string Crew)?> GetShiftInfoAsync(int shiftId);

    /// <summary>
    /// Takes the numeric asset ID, so the slug has to be resolved first.
    /// </summary>
    Task<List<WorkOrderSheetRow>> GetPendingWorkOrdersAsync(int assetId, int shiftId);

    Task<AreaIds> LoadAreaIdsAsync();

    /// <summary>
    /// Classifies a station by comparing its asset ID (and parent asset ID)
    /// against the area asset IDs.
    /// </summary>
    AssetType ResolveAssetType(int assetId, int? parentAssetId, AreaIds areaIds);

    /// <summary>
    /// Synchronous, so the rows, asset name and shift label must be gathered before building.
    /// </summary>
    IDocument BuildPdf(List<WorkOrderSheetRow> rows, string assetName,
        string shiftLabel, AssetType assetType);
}
