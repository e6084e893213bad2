/*
 * Thin layer between callers and the repository and PDF builder, with most methods forwarding
 * unchanged. It adds two pieces of logic: keeping only work orders whose status is Pending, and
 * classifying an asset into a sheet type. ResolveAssetType depends on the AreaIds returned by
 * LoadAreaIdsAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using QuestPDF.Infrastructure;
using MES.Framework.API.Models.WorkOrderSheet;

namespace MES.Framework.API.Services.WorkOrderSheet
{
    public class WorkOrderSheetService : IWorkOrderSheetService
    {
        private const string StatusPending = "Pending";

        private readonly IWorkOrderSheetRepository _repository;
        private readonly IWorkOrderSheetPdfBuilder _pdfBuilder;

        public WorkOrderSheetService(
            IWorkOrderSheetRepository repository,
            IWorkOrderSheetPdfBuilder pdfBuilder)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
            _pdfBuilder = pdfBuilder ?? throw new ArgumentNullException(nameof(pdfBuilder));
        }

        public Task<AssetInfo> ResolveAssetAsync(string assetSlug)
        {
            return _repository.ResolveAssetAsync(assetSlug);
        }

        public Task<(DateTime Date, string ShiftType, string Crew)?> GetShiftInfoAsync(int shiftId)
        {
            return _repository.GetShiftInfoAsync(shiftId);
        }

        public Task<AreaIds> LoadAreaIdsAsync()
        {
            return _repository.LoadAreaIdsAsync();
        }

        public async Task<List<WorkOrderSheetRow>> GetPendingWorkOrdersAsync(int assetId, int shiftId)
        {
            var all = await _repository.GetWorkOrdersAsync(assetId, shiftId);
            // The match ignores case, so "PENDING" and "pending" are both kept, while a row with a
            // null status is dropped.
            return all.Where(r => string.Equals(r.Status, StatusPending, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        /// <summary>
        /// Order matters. The asset's own id is checked against Wax, Paint and Punch first, and
        /// only then is its parent checked against Welds, Saws and Clips. An asset whose id equals
        /// the Paint id is Paint even if its parent is the Welds area. An asset matching none of
        /// these falls back to Weld.
        /// </summary>
        public AssetType ResolveAssetType(int assetId, int? parentAssetId, AreaIds areaIds)
        {
            if (assetId == areaIds.Wax)
                return AssetType.Wax;
            if (assetId == areaIds.Paint)
                return AssetType.Paint;
            if (assetId == areaIds.Punch)
                return AssetType.Punch;
            if (parentAssetId == areaIds.Welds)
                return AssetType.Weld;
            if (parentAssetId == areaIds.Saws)
                return AssetType.Saw;
            if (parentAssetId == areaIds.Clips)
                return AssetType.Clip;
            return AssetType.Weld;
        }

        /// <summary>
        /// Builds the document only and does not render or save it.
        /// </summary>
        public IDocument BuildPdf(List<WorkOrderSheetRow> rows, string assetName, string shiftLabel, AssetType assetType)
        {
            return _pdfBuilder.Build(rows, assetName, shiftLabel, assetType);
        }
    }
}
