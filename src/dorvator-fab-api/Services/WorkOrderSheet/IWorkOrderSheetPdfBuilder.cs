using MES.Framework.API.Models.WorkOrderSheet;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Services.WorkOrderSheet;

/// <summary>
/// QuestPDF document builder for the work-order sheet.
/// </summary>
public interface IWorkOrderSheetPdfBuilder
{
    IDocument Build(List<WorkOrderSheetRow> rows, string assetName,
        string shiftLabel, AssetType assetType);
}
