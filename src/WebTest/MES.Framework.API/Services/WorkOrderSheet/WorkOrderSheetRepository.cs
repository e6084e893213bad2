/*
 * Reads work order sheet data by sending named method calls through IExecutionService without a
 * user context, then turns the dictionary rows it gets back into model objects. Each public method
 * sends one request through ExecuteAsync and reads only the first table of the response. A missing
 * or empty table gives null for the asset and shift lookups and an empty result for work orders
 * and area ids. Column values pass through small helpers that treat a missing column and DBNull
 * the same way.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using MESF.Core.API.Services;
using MESF.Core.API.Models;
using MES.Framework.API.Models.WorkOrderSheet;

namespace MES.Framework.API.Services.WorkOrderSheet
{
    public class WorkOrderSheetRepository : IWorkOrderSheetRepository
    {
        private readonly IExecutionService _executionService;

        public WorkOrderSheetRepository(IExecutionService executionService)
        {
            _executionService = executionService ?? throw new ArgumentNullException(nameof(executionService));
        }

        public async Task<AssetInfo> ResolveAssetAsync(string assetSlug)
        {
            var response = await ExecuteAsync("DEL.GetDelayAssetsGrouped");
            // An empty response returns null, just as an unmatched slug does, so callers cannot
            // tell the two apart.
            if (response?.Tables == null || response.Tables.Count == 0 || response.Tables[0].Rows == null)
                return null;

            var slug = assetSlug.ToLowerInvariant();
            foreach (var row in response.Tables[0].Rows)
            {
                var name = row["AssetName"]?.ToString() ?? "";
                var rowSlug = name.ToLowerInvariant().Replace(" ", "-");
                if (rowSlug == slug)
                {
                    // ParentAssetId stays null when the column holds DBNull, and ResolveAssetType
                    // then falls through to its parent-area checks.
                    return new AssetInfo
                    {
                        AssetId = Convert.ToInt32(row["AssetId"]),
                        AssetName = name,
                        ParentAssetId = row["ParentAssetId"] != DBNull.Value
                            ? Convert.ToInt32(row["ParentAssetId"])
                            : (int?)null
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the production date, shift and crew from the first row for the given shift id,
        /// or null when there is no row.
        /// </summary>
        public async Task<(DateTime Date, string ShiftType, string Crew)?> GetShiftInfoAsync(int shiftId)
        {
            var response = await ExecuteAsync("MES.GetShiftByParameters", new List<Parameter>
            {
                new Parameter { Name = "ShiftId", Value = shiftId }
            });

            // The lifted comparison is false whenever a link in the null-conditional chain is
            // null, so those cases reach the final return null.
            if (response?.Tables?[0]?.Rows?.Count > 0)
            {
                var row = response.Tables[0].Rows[0];
                if (row == null)
                    return null;

                // The invariant culture makes a textual date parse the same way regardless of
                // server locale.
                var productionDate = Convert.ToDateTime(row["CurrentProductionDate"], CultureInfo.InvariantCulture);
                // A missing shift or crew becomes an empty string rather than null.
                var shift = row["CurrentShift"]?.ToString() ?? "";
                var crew = row["CurrentCrew"]?.ToString() ?? "";
                return (productionDate, shift, crew);
            }

            return null;
        }

        /// <summary>
        /// Returns every row the query produces, whatever its status; the service does the Pending
        /// filtering.
        /// </summary>
        public async Task<List<WorkOrderSheetRow>> GetWorkOrdersAsync(int assetId, int shiftId)
        {
            var response = await ExecuteAsync("FAB.GetWorkOrders", new List<Parameter>
            {
                new Parameter { Name = "AssetId", Value = assetId },
                new Parameter { Name = "ShiftId", Value = shiftId }
            });

            // Callers always get a list, which is empty when the response carries no rows.
            var rows = new List<WorkOrderSheetRow>();
            if (response?.Tables == null || response.Tables.Count == 0 || response.Tables[0].Rows == null)
                return rows;

            foreach (var row in response.Tables[0].Rows)
            {
                rows.Add(MapRow(row));
            }

            return rows;
        }

        /// <summary>
        /// Reads name/value setting rows and keeps only the six area names below. A value must
        /// parse as an integer or the row is skipped: "SawsAreaId" with "12" sets Saws to 12, while
        /// "abc" is ignored. If a name repeats, the last row wins. Areas with no usable row keep
        /// the AreaIds defaults.
        /// </summary>
        public async Task<AreaIds> LoadAreaIdsAsync()
        {
            var response = await ExecuteAsync("UTL.GetSettings");
            var ids = new AreaIds();
            if (response?.Tables == null || response.Tables.Count == 0 || response.Tables[0].Rows == null)
                return ids;

            foreach (var row in response.Tables[0].Rows)
            {
                // TryGetValue covers rows that lack either column, and a null cell yields a null
                // string.
                var name = row.TryGetValue("SettingName", out var n) ? n?.ToString() : null;
                var val = row.TryGetValue("Value", out var v) ? v?.ToString() : null;

                // int.TryParse returns false for null, so rows with a missing value are skipped
                // here too.
                if (name == null || !int.TryParse(val, out var id))
                    continue;

                switch (name)
                {
                    // The setting named DefaultAreaId fills the Welds slot.
                    case "DefaultAreaId": ids.Welds = id; break;
                    case "SawsAreaId": ids.Saws = id; break;
                    case "WaxAreaId": ids.Wax = id; break;
                    case "PaintAreaId": ids.Paint = id; break;
                    case "PunchAreaId": ids.Punch = id; break;
                    case "ClipsAreaId": ids.Clips = id; break;
                }
            }

            return ids;
        }

        /// <summary>
        /// Replaces null parameters with an empty list. It runs the synchronous ExecuteWithoutUser
        /// call on a thread-pool thread so callers can await it, and any exception it throws
        /// surfaces at the await.
        /// </summary>
        private Task<ExecuteResponse> ExecuteAsync(string method, List<Parameter> parameters = null)
        {
            var request = new ExecuteRequest
            {
                Method = method,
                Parameters = parameters ?? new List<Parameter>()
            };
            return Task.Run(() => _executionService.ExecuteWithoutUser(request));
        }

        /// <summary>
        /// Maps one result row column by column. WorkOrderId, AssetId and Sequence are non-nullable
        /// and become 0 when missing or DBNull. Every other numeric or boolean field becomes null
        /// instead. A value the Convert methods cannot handle, such as non-numeric text, throws and
        /// stops the whole mapping loop.
        /// </summary>
        private static WorkOrderSheetRow MapRow(Dictionary<string, object> row)
        {
            return new WorkOrderSheetRow
            {
                WorkOrderId = ToInt(row, "WorkOrderId"),
                WorkOrderNumber = ToString(row, "WorkOrderNumber"),
                AssetId = ToInt(row, "AssetId"),
                ProductId = ToNullableInt(row, "ProductId"),
                ClipId = ToNullableInt(row, "ClipId"),
                ClipPartNumber = ToString(row, "ClipPartNumber"),
                CustomerClipPartNumber = ToString(row, "CustomerClipPartNumber"),
                ClipGauge = ToNullableDouble(row, "ClipGauge"),
                ClipWidthTolerance = ToString(row, "ClipWidthTolerance"),
                ClipHeightTolerance = ToString(row, "ClipHeightTolerance"),
                ClipMaterialGrade = ToString(row, "ClipMaterialGrade"),
                ClipTestCheckCycle = ToNullableInt(row, "ClipTestCheckCycle"),
                ClipHoleSizes = ToString(row, "ClipHoleSizes"),
                ClipHoleDetail = ToString(row, "ClipHoleDetail"),
                ClipPunchParts = ToString(row, "ClipPunchParts"),
                ClipButtonParts = ToString(row, "ClipButtonParts"),
                ClipTotalHoles = ToNullableInt(row, "ClipTotalHoles"),
                Quantity = ToNullableInt(row, "Quantity"),
                Sequence = ToInt(row, "Sequence"),
                Status = ToString(row, "Status"),
                Notes = ToString(row, "Notes"),
                Ship = ToString(row, "Ship"),
                PartNumber = ToString(row, "PartNumber"),
                CustomerName = ToString(row, "CustomerName"),
                SectionName = ToString(row, "SectionName"),
                GradeName = ToString(row, "GradeName"),
                Program = ToString(row, "Program"),
                CutLength = ToNullableDouble(row, "CutLength"),
                FinishedLength = ToNullableDouble(row, "FinishedLength"),
                BundleCount = ToNullableInt(row, "BundleCount"),
                EntryKeeper = ToString(row, "EntryKeeper"),
                ExitKeeper = ToString(row, "ExitKeeper"),
                BottomKeeper = ToString(row, "BottomKeeper"),
                ClipWidth = ToNullableDouble(row, "ClipWidth"),
                ClipHeight = ToNullableDouble(row, "ClipHeight"),
                HolePattern = ToString(row, "HolePattern"),
                HoleGage = ToString(row, "HoleGage"),
                SideGage = ToString(row, "SideGage"),
                WebHoles = ToString(row, "WebHoles"),
                Tolerance = ToString(row, "Tolerance"),
                CleaningCycle = ToNullableInt(row, "CleaningCycle"),
                StickSize = ToString(row, "StickSize"),
                GroovedTimber = ToString(row, "GroovedTimber"),
                PaintCutType = ToString(row, "PaintCutType"),
                SpecialInstructions = ToString(row, "SpecialInstructions"),
                BandUp = ToNullableBool(row, "BandUp"),
                TargetLength = ToNullableDouble(row, "TargetLength"),
                TopTolerance = ToNullableDouble(row, "TopTolerance"),
                BottomTolerance = ToNullableDouble(row, "BottomTolerance"),
                FinishPcB = ToNullableInt(row, "FinishPcB"),
                MillLength = ToNullableDouble(row, "MillLength"),
                MillPcB = ToNullableInt(row, "MillPcB")
            };
        }

        private static string ToString(Dictionary<string, object> row, string key)
        {
            // Returns null for a missing column, DBNull or a null value, and otherwise the value's
            // ToString text.
            return row.TryGetValue(key, out var v) && v != DBNull.Value ? v?.ToString() : null;
        }

        private static int ToInt(Dictionary<string, object> row, string key)
        {
            // Convert.ToInt32 rounds fractional values to even, so 2.5 becomes 2 and 3.5 becomes
            // 4.
            return row.TryGetValue(key, out var v) && v != DBNull.Value ? Convert.ToInt32(v) : 0;
        }

        private static int? ToNullableInt(Dictionary<string, object> row, string key)
        {
            return row.TryGetValue(key, out var v) && v != DBNull.Value ? Convert.ToInt32(v) : (int?)null;
        }

        private static double? ToNullableDouble(Dictionary<string, object> row, string key)
        {
            // Text values are parsed with the current culture, so the decimal separator depends on
            // server settings.
            return row.TryGetValue(key, out var v) && v != DBNull.Value ? Convert.ToDouble(v) : (double?)null;
        }

        private static bool? ToNullableBool(Dictionary<string, object> row, string key)
        {
            // Convert.ToBoolean maps numbers by zero versus nonzero, and accepts text only in the
            // form "True" or "False", ignoring case.
            return row.TryGetValue(key, out var v) && v != DBNull.Value ? Convert.ToBoolean(v) : (bool?)null;
        }
    }
}
