/*
 * Renders one work order as a bordered QuestPDF card with three parts: a header with the index,
 * the work order number and a Code 128 barcode, then a six-column grid of label/value pairs, then
 * a bottom block with the quantity and bundle totals. Compose asks GetFieldRows for the grid
 * contents, and that method dispatches on the asset type to a builder returning FieldRow records.
 * Each record becomes one table row through three AddFieldPair calls. The bundle block divides the
 * quantity by the per-bundle count from GetBundleCountField. All state is set in the constructor
 * and only read afterwards.
 */
using MES.Framework.API.Models.WorkOrderSheet;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;

namespace MES.Framework.API.Components.WorkOrderSheet
{
    /// <summary>
    /// Composable component that renders a single work order card
    /// with asset-type-specific fields.
    /// </summary>
    public class WorkOrderCardComponent : IComponent
    {
        private readonly WorkOrderSheetRow _wo;
        /// <summary>
        /// Printed as-is ahead of the work order number in the header; the component does not
        /// validate or adjust it.
        /// </summary>
        private readonly int _index;
        /// <summary>
        /// Selects the grid fields, the bundle count source and label, and whether the bottom block
        /// uses the short Clip layout or the bundle-total layout.
        /// </summary>
        private readonly AssetType _assetType;

        private const string BorderColor = "#999999";
        private const string LabelBg = "#F0F0F0";
        /// <summary>
        /// Size for value text; labels use the smaller LabelFontSize, while the header uses 8 and
        /// the bundle total uses 18.
        /// </summary>
        private const float FontSize = 7f;
        private const float LabelFontSize = 6.5f;
        private const float Pad = 2f;

        public WorkOrderCardComponent(WorkOrderSheetRow wo, int index, AssetType assetType)
        {
            _wo = wo;
            _index = index;
            _assetType = assetType;
        }

        public void Compose(IContainer container)
        {
            container
                .Border(1)
                .BorderColor(BorderColor)
                .Column(col =>
                {
                    // === HEADER ROW ===
                    col.Item().BorderBottom(1).BorderColor(BorderColor).Background("#E8E8E8").Padding(Pad).Row(headerRow =>
                    {
                        // Takes whatever width is left after the fixed 150-wide barcode slot, or
                        // the whole row when no barcode is added.
                        headerRow.RelativeItem(1)
                            .AlignLeft().AlignMiddle().Text($"  {_index}    Work Order # {_wo.WorkOrderNumber}")
                            .FontSize(8).Bold();

                        // The barcode is skipped for a null or empty number, but the header text
                        // still renders with an empty number after the label.
                        if (!string.IsNullOrEmpty(_wo.WorkOrderNumber))
                        {
                            // The image is requested at 480 by 60 and placed in a 150-wide
                            // constant column, so it is drawn scaled down to that width.
                            var barcodeImage = BarcodeHelper.GenerateCode128(_wo.WorkOrderNumber, 480, 60);
                            headerRow.ConstantItem(150)
                                .AlignRight().AlignMiddle()
                                .Image(barcodeImage);
                        }
                    });

                    // === FIELD GRID ===
                    var fieldRows = GetFieldRows();

                    // Six columns hold three label/value pairs per row. Every FieldRow adds
                    // exactly six cells through AddFieldPair, and the bottom block also fills six
                    // columns per row, so cells never drift into the wrong column.
                    col.Item().Table(table =>
                    {
                        table.ColumnsDefinition(columns =>
                        {
                            columns.RelativeColumn(2.2f); // Label 1
                            columns.RelativeColumn(2f);   // Value 1
                            columns.RelativeColumn(2.5f);   // Label 2 (wider for "CLEANING COUNT")
                            columns.RelativeColumn(2f);   // Value 2
                            columns.RelativeColumn(2f);   // Label 3
                            columns.RelativeColumn(1.8f);   // Value 3 (narrower for short numbers)
                        });

                        foreach (var row in fieldRows)
                        {
                            AddFieldPair(table, row.Label1, row.Value1);
                            AddFieldPair(table, row.Label2, row.Value2);
                            AddFieldPair(table, row.Label3, row.Value3);
                        }

                        // === BOTTOM SECTION: Bundle/Quantity info ===
                        if (_assetType == AssetType.Clip)
                        {
                            // Clip: just AMOUNT TO PROCESS
                            table.Cell().Background(LabelBg).BorderTop(1).BorderColor(BorderColor).Padding(Pad)
                                .Text("AMOUNT TO PROCESS:").FontSize(LabelFontSize).Bold();
                            // AMOUNT TO PROCESS is shown with thousands separators, for example
                            // 12500 prints as "12,500 pcs.", and stays blank when Quantity is
                            // null.
                            table.Cell().BorderTop(1).BorderColor(BorderColor).Padding(Pad)
                                .Text(_wo.Quantity.HasValue ? $"{_wo.Quantity.Value:N0} pcs." : "").FontSize(FontSize);
                            // Spans the remaining four columns so the Clip bottom row totals six
                            // cells.
                            table.Cell().ColumnSpan(4).BorderTop(1).BorderColor(BorderColor).Padding(Pad)
                                .Text("").FontSize(FontSize);
                        }
                        else
                        {
                            // All other types: bundle count label + value, then
                            // TOTAL BUNDLES label and count spanning 2 rows,
                            // then AMOUNT TO PROCESS + value below.

                            // Calculate total bundles
                            var bundleCountField = GetBundleCountField();
                            // The label is chosen on the same asset-type switch as the count, so
                            // the printed label always matches the number beside it.
                            var bundleCountLabel = GetBundleCountLabel();
                            // The total is the quantity divided by the per-bundle count, rounded
                            // up, so a partial bundle counts as a full one. For example, 1000
                            // pieces at 300 per bundle gives 3.33, which rounds to 4. A null, zero
                            // or negative count, or a missing quantity, yields 0 and avoids
                            // dividing by zero. A null count fails the lifted > 0 comparison.
                            var total = bundleCountField > 0 && _wo.Quantity.HasValue
                                ? (int)Math.Ceiling((double)_wo.Quantity.Value / bundleCountField.Value) : 0;

                            // Top-left: dynamic label/value
                            table.Cell().Background(LabelBg).BorderTop(1).BorderColor(BorderColor).Padding(Pad)
                                .Text(bundleCountLabel + ":").FontSize(LabelFontSize).Bold();
                            // This row holds two cells, then two cells spanning two columns and
                            // two rows each, which together fill all six columns of the first
                            // bottom row.
                            table.Cell().BorderTop(1).BorderColor(BorderColor).Padding(Pad)
                                .Text(bundleCountField > 0 ? $"{bundleCountField} pcs." : "").FontSize(FontSize);

                            // TOTAL BUNDLES label as a stacked column spanning 2 rows
                            table.Cell().ColumnSpan(2).RowSpan(2)
                                .BorderTop(1).BorderColor(BorderColor)
                                .AlignRight().AlignMiddle()
                                .Padding(Pad)
                                .Column(tbLabel =>
                                {
                                    // The label is split over two stacked lines so it fits the
                                    // two-row height beside the large total.
                                    tbLabel.Item().AlignRight().Text("Total Bundles").FontSize(LabelFontSize).Bold();
                                    tbLabel.Item().AlignRight().Text("to Process:").FontSize(LabelFontSize).Bold();
                                });

                            // Right: bold total bundles spanning 2 rows
                            table.Cell().ColumnSpan(2).RowSpan(2)
                                .BorderTop(1).BorderColor(BorderColor)
                                .AlignCenter().AlignMiddle()
                                .Padding(Pad)
                                .Text($"{total}").FontSize(18).Bold();

                            // Bottom-left: AMOUNT TO PROCESS
                            table.Cell().Background(LabelBg).Padding(Pad)
                                .Text("AMOUNT TO PROCESS:").FontSize(LabelFontSize).Bold();
                            // This cell and the label before it fill columns 1–2 of the second
                            // bottom row. Columns 3–6 are still occupied by the two RowSpan(2)
                            // cells, so this row needs no further cells and no top border.
                            table.Cell().Padding(Pad)
                                .Text(_wo.Quantity.HasValue ? $"{_wo.Quantity.Value:N0} pcs." : "").FontSize(FontSize);
                        }
                    });
                });
        }

        /// <summary>
        /// Always emits exactly two cells to keep the six-column grid aligned. A null label
        /// produces two blank cells and ignores the value. A non-null label with a null value shows
        /// the label and an empty value cell.
        /// </summary>
        private static void AddFieldPair(TableDescriptor table, string? label, string? value)
        {
            if (label != null)
            {
                table.Cell().Background(LabelBg).BorderBottom(0.5f).BorderColor("#DDDDDD").Padding(Pad)
                    .Text($"{label}:").FontSize(LabelFontSize).Bold();
                table.Cell().BorderBottom(0.5f).BorderColor("#DDDDDD").Padding(Pad)
                    .Text(value ?? "").FontSize(FontSize);
            }
            else
            {
                table.Cell().BorderBottom(0.5f).BorderColor("#DDDDDD").Padding(Pad).Text("").FontSize(FontSize);
                table.Cell().BorderBottom(0.5f).BorderColor("#DDDDDD").Padding(Pad).Text("").FontSize(FontSize);
            }
        }

        /// <summary>
        /// Saw cards use FinishPcB as the pieces-per-bundle figure; every other type uses
        /// BundleCount.
        /// </summary>
        private int? GetBundleCountField()
        {
            return _assetType switch
            {
                AssetType.Saw => _wo.FinishPcB,
                _ => _wo.BundleCount
            };
        }

        private string GetBundleCountLabel()
        {
            return _assetType switch
            {
                AssetType.Saw => "FINISH Pc.B",
                _ => "PIECES PER BUNDLE"
            };
        }

        /// <summary>
        /// Asset types without their own case fall back to the Weld field set. The bottom block
        /// still branches separately on Clip versus everything else.
        /// </summary>
        private List<FieldRow> GetFieldRows()
        {
            return _assetType switch
            {
                AssetType.Weld => GetWeldFields(),
                AssetType.Saw => GetSawFields(),
                AssetType.Wax => GetWaxFields(),
                AssetType.Paint => GetPaintFields(),
                AssetType.Punch => GetPunchFields(),
                AssetType.Clip => GetClipFields(),
                _ => GetWeldFields()
            };
        }

        private List<FieldRow> GetWeldFields()
        {
            // Weld shows clip size and hole pattern together in one cell; see
            // FormatClipSizeWithHolePattern.
            var clipSizePattern = FormatClipSizeWithHolePattern();
            // Drops null or empty gages and joins the rest with " / ". For example, "10" and null
            // give "10". When both are missing the result is "", which is passed on as null for
            // the GAGES value.
            var gages = string.Join(" / ", new[] { _wo.HoleGage ?? "", _wo.SideGage ?? "" }.Where(s => s != ""));
            // Rows with fewer than three pairs leave their trailing columns blank through the
            // FieldRow defaults. Lengths print with two decimals.
            return new List<FieldRow>
            {
                new FieldRow("CUSTOMER", _wo.CustomerName, "CLIP SIZE", clipSizePattern),
                new FieldRow("PART NUMBER", _wo.PartNumber, "GAGES", gages != "" ? gages : null),
                new FieldRow("SECTION", _wo.SectionName, "PROGRAM", _wo.Program),
                new FieldRow("GRADE", _wo.GradeName, "CLEANING COUNT", _wo.CleaningCycle?.ToString(), "STICK SIZE", _wo.StickSize),
                new FieldRow("CUT LENGTH", _wo.CutLength?.ToString("F2"), "ENTRY KEEPER", _wo.EntryKeeper, "TIMBER SIZE", _wo.GroovedTimber),
                new FieldRow("WEB HOLES", _wo.WebHoles, "EXIT KEEPER", _wo.ExitKeeper),
                new FieldRow("FINISHED LENGTH", _wo.FinishedLength?.ToString("F2"), "BOTTOM KEEPER", _wo.BottomKeeper),
                new FieldRow("TOLERANCE", _wo.Tolerance)
            };
        }

        /// <summary>
        /// The last two rows have no first pair, so MILL Pc.B and FINISH Pc.B appear in the middle
        /// columns under the tolerance entries. Lengths print with two decimals and tolerances with
        /// three.
        /// </summary>
        private List<FieldRow> GetSawFields()
        {
            var rows = new List<FieldRow>();
            rows.Add(new FieldRow("CUSTOMER", _wo.CustomerName, "TARGET LENGTH", _wo.TargetLength?.ToString("F2"), "SHIP", _wo.Ship));
            rows.Add(new FieldRow("PART NUMBER", _wo.PartNumber, "TOP TOLERANCE", _wo.TopTolerance?.ToString("F3")));
            rows.Add(new FieldRow("SECTION", _wo.SectionName, "BOTTOM TOLERANCE", _wo.BottomTolerance?.ToString("F3")));
            rows.Add(new FieldRow("GRADE", _wo.GradeName, "MILL LENGTH", _wo.MillLength?.ToString("F2")));
            rows.Add(new FieldRow(null, null, "MILL Pc.B", _wo.MillPcB?.ToString()));
            rows.Add(new FieldRow(null, null, "FINISH Pc.B", _wo.FinishPcB?.ToString()));
            return rows;
        }

        private List<FieldRow> GetWaxFields()
        {
            var clipSizePattern = FormatClipSizeWithHolePattern();
            return new List<FieldRow>
            {
                new FieldRow("CUSTOMER", _wo.CustomerName, "FINISHED LENGTH", _wo.FinishedLength?.ToString("F2")),
                new FieldRow("PART NUMBER", _wo.PartNumber, "WEB HOLES", _wo.WebHoles),
                new FieldRow("SECTION", _wo.SectionName, "CLIP SIZE", clipSizePattern),
                new FieldRow("GRADE", _wo.GradeName)
            };
        }

        /// <summary>
        /// Builds "width x height" when either dimension is present, and a missing side prints
        /// empty, for example 4 and null give "4 x ". The hole pattern follows after two spaces,
        /// empty parts are skipped, and the result is "" when nothing is set.
        /// </summary>
        private string FormatClipSizeWithHolePattern()
        {
            var parts = new[]
            {
                _wo.ClipWidth.HasValue || _wo.ClipHeight.HasValue
                    ? $"{_wo.ClipWidth} x {_wo.ClipHeight}"
                    : "",
                _wo.HolePattern ?? ""
            }.Where(s => s != "");
            return string.Join("  ", parts);
        }

        private List<FieldRow> GetPaintFields()
        {
            return new List<FieldRow>
            {
                new FieldRow("CUSTOMER", _wo.CustomerName, "FINISHED LENGTH", _wo.FinishedLength?.ToString("F2")),
                new FieldRow("PART NUMBER", _wo.PartNumber, "WEB HOLES", _wo.WebHoles),
                new FieldRow("SECTION", _wo.SectionName, "SQ. CUT / OR CLIP", _wo.PaintCutType),
                new FieldRow("GRADE", _wo.GradeName, "SPECIAL INSTR.", _wo.SpecialInstructions)
            };
        }

        /// <summary>
        /// BandUp prints as Yes or No, and is blank when it is null.
        /// </summary>
        private List<FieldRow> GetPunchFields()
        {
            return new List<FieldRow>
            {
                new FieldRow("CUSTOMER", _wo.CustomerName, "CUT LENGTH", _wo.CutLength?.ToString("F2")),
                new FieldRow("PART NUMBER", _wo.PartNumber, "BAND UP", _wo.BandUp.HasValue ? (_wo.BandUp.Value ? "Yes" : "No") : ""),
                new FieldRow("SECTION", _wo.SectionName),
                new FieldRow("GRADE", _wo.GradeName)
            };
        }

        private List<FieldRow> GetClipFields()
        {
            // Unlike the Weld/Wax helper, this leaves out the hole pattern and yields null rather
            // than "" when both dimensions are missing.
            string? clipDimensions = (_wo.ClipWidth != null || _wo.ClipHeight != null)
                ? $"{_wo.ClipWidth} x {_wo.ClipHeight}"
                : null;

            // CLIP falls back to the dimensions when there is no clip part number, and HOLES
            // prefers ClipHoleDetail over ClipHoleSizes. Gauge uses "0.####", which trims trailing
            // zeros to at most four decimals, for example 0.1250 prints as "0.125".
            return new List<FieldRow>
            {
                new FieldRow("CLIP", _wo.ClipPartNumber ?? clipDimensions, "SIZE", clipDimensions, "GAUGE", _wo.ClipGauge?.ToString("0.####")),
                new FieldRow("CUST. CLIP PART #", _wo.CustomerClipPartNumber, "WIDTH TOL", _wo.ClipWidthTolerance, "HEIGHT TOL", _wo.ClipHeightTolerance),
                new FieldRow("MATERIAL GRADE", _wo.ClipMaterialGrade, "HOLE PATTERN", _wo.HolePattern, "HOLE GAGE", _wo.HoleGage),
                new FieldRow("HOLES", _wo.ClipHoleDetail ?? _wo.ClipHoleSizes, "TOTAL HOLES", _wo.ClipTotalHoles?.ToString(), "TEST CYCLE", _wo.ClipTestCheckCycle?.ToString()),
                new FieldRow("PUNCH PART #", _wo.ClipPunchParts, "BUTTON PART #", _wo.ClipButtonParts)
            };
        }

        /// <summary>
        /// Holds up to three label/value pairs for one grid row; omitted pairs default to null and
        /// AddFieldPair renders them as blank cells.
        /// </summary>
        private record FieldRow(string? Label1, string? Value1, string? Label2 = null, string? Value2 = null, string? Label3 = null, string? Value3 = null);
    }
}
