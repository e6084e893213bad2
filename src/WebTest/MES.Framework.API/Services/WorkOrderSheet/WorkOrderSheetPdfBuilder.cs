/*
 * Builds an A4 QuestPDF document that lays out work order rows as stacked cards, with the asset
 * name, a fixed title and the shift label in the header and a page counter in the footer.
 * WorkOrderCardComponent draws each card from its row, its 1-based position and the asset type.
 * The asset type also sets the height of the spacers between cards. The document is returned
 * unrendered, and its metadata title is built from the asset name and shift label.
 */
using System.Collections.Generic;
using QuestPDF.Drawing;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using MES.Framework.API.Components.WorkOrderSheet;
using MES.Framework.API.Models.WorkOrderSheet;

namespace MES.Framework.API.Services.WorkOrderSheet
{
    public class WorkOrderSheetPdfBuilder : IWorkOrderSheetPdfBuilder
    {
        const float PageMarginCm = 0.5f;
        const float ContentTopPadding = 5f;
        const float WeldCardSpacing = 4f;
        const float DefaultCardSpacing = 8f;
        const int HeaderFontSize = 14;
        const int ShiftLabelFontSize = 10;
        const int FooterFontSize = 7;

        public IDocument Build(
            List<WorkOrderSheetRow> rows,
            string assetName,
            string shiftLabel,
            AssetType assetType)
        {
            // Weld sheets get 4-point gaps between cards and every other asset type gets 8, which
            // fits weld cards closer together.
            var cardSpacing = assetType == AssetType.Weld ? WeldCardSpacing : DefaultCardSpacing;

            return Document.Create(container =>
            {
                container.Page(page =>
                {
                    page.Size(PageSizes.A4);
                    // This gives a half-centimetre margin on all four sides.
                    page.Margin(PageMarginCm, Unit.Centimetre);

                    // The three relative items share the width equally, so the centre title stays
                    // centred however long the asset name or shift label is.
                    page.Header().Row(row =>
                    {
                        row.RelativeItem().AlignLeft().Text(assetName).FontSize(HeaderFontSize).Bold();
                        row.RelativeItem().AlignCenter().Text("Work Order Sheet").FontSize(HeaderFontSize).Bold();
                        row.RelativeItem().AlignRight().Text(shiftLabel).FontSize(ShiftLabelFontSize);
                    });

                    page.Content().PaddingTop(ContentTopPadding).Column(column =>
                    {
                        for (var i = 0; i < rows.Count; i++)
                        {
                            // A spacer goes only between cards, so 3 rows give 2 gaps and none
                            // before the first card. An empty list gives an empty content column.
                            if (i > 0)
                                column.Item().Height(cardSpacing);

                            // The card number is the row's position plus one, so rows[2] is
                            // numbered 3.
                            column.Item().Component(new WorkOrderCardComponent(rows[i], i + 1, assetType));
                        }
                    });

                    // The footer reads as current page over total pages, for example "2 / 5".
                    page.Footer().AlignCenter().Text(x =>
                    {
                        x.CurrentPageNumber().FontSize(FooterFontSize);
                        x.Span(" / ").FontSize(FooterFontSize);
                        x.TotalPages().FontSize(FooterFontSize);
                    });
                });
            })
            .WithMetadata(new DocumentMetadata
            {
                Title = $"{assetName} - Work Orders - {shiftLabel}"
            });
        }
    }
}
