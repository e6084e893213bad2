/*
 * Declares asynchronous reads that supply the work-order sheet with station asset, shift,
 * work-order row and area-ID data.
 */
using MES.Framework.API.Models.WorkOrderSheet;

namespace MES.Framework.API.Services.WorkOrderSheet;

/// <summary>
/// Data access for the work-order sheet.
/// </summary>
public interface IWorkOrderSheetRepository
{
    Task<AssetInfo?> ResolveAssetAsync(string assetSlug);

    /// <summary>
    /// The nullable tuple means callers must handle a shift ID that yields no date, shift type and
    /// crew.
    /// </summary>
    Task<(DateTime Date, string ShiftType, string Crew)?> GetShiftInfoAsync(int shiftId);

    Task<List<WorkOrderSheetRow>> GetWorkOrdersAsync(int assetId, int shiftId);

    Task<AreaIds> LoadAreaIdsAsync();
}
