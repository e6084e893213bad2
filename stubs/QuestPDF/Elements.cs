// Stand-in for the QuestPDF library (a layout engine and renderer, not served here):
// the layout elements behind the fluent API, measured by width and drawn with SkiaSharp.
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Elements
{
    internal class PageContext
    {
        public SKCanvas Canvas;
        public int Number;
        public int Total;
    }

    internal abstract class Element
    {
        public abstract SKSize Measure(PageContext page, float width);

        public abstract void Draw(PageContext page, SKRect area);

        // Whether part of the element is left for the next page.
        public virtual bool HasMore => false;
    }

    internal class Container : Element, IContainer
    {
        public Element Child;

        public override SKSize Measure(PageContext page, float width) => Child?.Measure(page, width) ?? SKSize.Empty;

        public override void Draw(PageContext page, SKRect area) => Child?.Draw(page, area);

        public override bool HasMore => Child?.HasMore ?? false;
    }

    internal class PaddingElement : Container
    {
        public float Left, Top, Right, Bottom;

        public override SKSize Measure(PageContext page, float width)
        {
            var size = base.Measure(page, width - Left - Right);
            return new SKSize(size.Width + Left + Right, size.Height + Top + Bottom);
        }

        public override void Draw(PageContext page, SKRect area) =>
            base.Draw(page, new SKRect(area.Left + Left, area.Top + Top, area.Right - Right, area.Bottom - Bottom));
    }

    internal class BorderElement : Container
    {
        public float Left, Top, Right, Bottom;
        public SKColor Color = SKColors.Black;

        public override void Draw(PageContext page, SKRect area)
        {
            base.Draw(page, area);
            using var paint = new SKPaint { Color = Color };
            page.Canvas.DrawRect(area.Left, area.Top, area.Width, Top, paint);
            page.Canvas.DrawRect(area.Left, area.Bottom - Bottom, area.Width, Bottom, paint);
            page.Canvas.DrawRect(area.Left, area.Top, Left, area.Height, paint);
            page.Canvas.DrawRect(area.Right - Right, area.Top, Right, area.Height, paint);
        }
    }

    internal class BackgroundElement : Container
    {
        public SKColor Color;

        public override void Draw(PageContext page, SKRect area)
        {
            using var paint = new SKPaint { Color = Color };
            page.Canvas.DrawRect(area, paint);
            base.Draw(page, area);
        }
    }

    internal class AlignmentElement : Container
    {
        // 0 start, 0.5 centre, 1 end; null stretches the child over the area.
        public float? Horizontal, Vertical;

        public override void Draw(PageContext page, SKRect area)
        {
            var size = base.Measure(page, area.Width);
            var width = Horizontal.HasValue ? Math.Min(size.Width, area.Width) : area.Width;
            var height = Vertical.HasValue ? Math.Min(size.Height, area.Height) : area.Height;
            var left = area.Left + (area.Width - width) * (Horizontal ?? 0);
            var top = area.Top + (area.Height - height) * (Vertical ?? 0);
            base.Draw(page, SKRect.Create(left, top, width, height));
        }
    }

    internal class HeightElement : Container
    {
        public float Value;

        public override SKSize Measure(PageContext page, float width) => new SKSize(base.Measure(page, width).Width, Value);
    }

    internal class ColumnElement : Element
    {
        public readonly List<Container> Items = new List<Container>();

        // The first item that the next page draws.
        private int _next;

        public override SKSize Measure(PageContext page, float width)
        {
            var sizes = Items.Select(item => item.Measure(page, width)).ToList();
            return new SKSize(sizes.Select(s => s.Width).DefaultIfEmpty().Max(), sizes.Sum(s => s.Height));
        }

        public override void Draw(PageContext page, SKRect area)
        {
            var top = area.Top;
            for (; _next < Items.Count; _next++)
            {
                var height = Items[_next].Measure(page, area.Width).Height;
                // The first item is drawn even when it is taller than the area, so it spills past
                // the bottom. QuestPDF instead fails with a layout exception when content cannot
                // fit on a page.
                if (top + height > area.Bottom + 0.5f && top > area.Top)
                    return;
                Items[_next].Draw(page, new SKRect(area.Left, top, area.Right, top + height));
                top += height;
            }
            _next = 0;
        }

        public override bool HasMore => _next > 0;
    }

    /// <summary>
    /// HasMore keeps its default of false here, so a row is always drawn whole on one page. In
    /// QuestPDF, a row's items can continue on the next page.
    /// </summary>
    internal class RowElement : Element
    {
        public readonly List<(float? Constant, float Relative, Container Item)> Items = new List<(float?, float, Container)>();

        private float[] Widths(float width)
        {
            var rest = width - Items.Sum(i => i.Constant ?? 0);
            var relative = Items.Sum(i => i.Constant.HasValue ? 0 : i.Relative);
            return Items.Select(i => i.Constant ?? rest * i.Relative / relative).ToArray();
        }

        public override SKSize Measure(PageContext page, float width)
        {
            var widths = Widths(width);
            return new SKSize(width, Items.Select((i, k) => i.Item.Measure(page, widths[k]).Height).DefaultIfEmpty().Max());
        }

        public override void Draw(PageContext page, SKRect area)
        {
            var widths = Widths(area.Width);
            var left = area.Left;
            for (var k = 0; k < Items.Count; k++)
            {
                Items[k].Item.Draw(page, SKRect.Create(left, area.Top, widths[k], area.Height));
                left += widths[k];
            }
        }
    }

    internal class TableCell : Container, ITableCellContainer
    {
        public int Row, Column, ColumnSpan = 1, RowSpan = 1;
    }

    /// <summary>
    /// HasMore also stays false here, so the whole table is drawn into one area and is never split.
    /// QuestPDF carries a table's rows over to the following pages.
    /// </summary>
    internal class TableElement : Element
    {
        public readonly List<float> Columns = new List<float>();
        public readonly List<TableCell> Cells = new List<TableCell>();

        // Places the cells on the grid and returns the columns' and rows' edges.
        private (float[] X, float[] Y) Layout(PageContext page, float width)
        {
            var taken = new HashSet<(int, int)>();
            int row = 0, column = 0;
            foreach (var cell in Cells)
            {
                while (column + cell.ColumnSpan > Columns.Count
                    || Enumerable.Range(column, cell.ColumnSpan).Any(c => taken.Contains((row, c))))
                {
                    if (++column + cell.ColumnSpan > Columns.Count)
                    {
                        row++;
                        column = 0;
                    }
                }
                cell.Row = row;
                cell.Column = column;
                for (var r = row; r < row + cell.RowSpan; r++)
                    for (var c = column; c < column + cell.ColumnSpan; c++)
                        taken.Add((r, c));
                column += cell.ColumnSpan;
            }

            var x = new float[Columns.Count + 1];
            for (var c = 0; c < Columns.Count; c++)
                x[c + 1] = x[c] + width * Columns[c] / Columns.Sum();

            var heights = new float[Cells.Max(c => c.Row + c.RowSpan)];
            foreach (var cell in Cells.OrderBy(c => c.RowSpan))
            {
                var height = cell.Measure(page, x[cell.Column + cell.ColumnSpan] - x[cell.Column]).Height;
                var last = cell.Row + cell.RowSpan - 1;
                var spanned = heights.Skip(cell.Row).Take(cell.RowSpan).Sum();
                if (height > spanned)
                    heights[last] += height - spanned;
            }

            var y = new float[heights.Length + 1];
            for (var r = 0; r < heights.Length; r++)
                y[r + 1] = y[r] + heights[r];
            return (x, y);
        }

        public override SKSize Measure(PageContext page, float width) => new SKSize(width, Layout(page, width).Y[^1]);

        public override void Draw(PageContext page, SKRect area)
        {
            var (x, y) = Layout(page, area.Width);
            foreach (var cell in Cells)
            {
                cell.Draw(page, new SKRect(area.Left + x[cell.Column], area.Top + y[cell.Row],
                    area.Left + x[cell.Column + cell.ColumnSpan], area.Top + y[cell.Row + cell.RowSpan]));
            }
        }
    }

    internal class TextSpan
    {
        /// <summary>
        /// A null family gives the platform's default typeface in this stub. QuestPDF's default
        /// text style uses the Lato family.
        /// </summary>
        private static readonly SKTypeface Regular = SKTypeface.FromFamilyName(null);
        private static readonly SKTypeface Heavy = SKTypeface.FromFamilyName(null, SKFontStyle.Bold);

        public Func<PageContext, string> Content;
        public float Size = 12;
        public bool Bold;

        public SKFont Font() => new SKFont(Bold ? Heavy : Regular, Size) { Subpixel = true, LinearMetrics = true };
    }

    // One line of text, never wrapped.
    internal class TextElement : Element
    {
        public readonly List<TextSpan> Spans = new List<TextSpan>();

        public override SKSize Measure(PageContext page, float width)
        {
            float lineWidth = 0, lineHeight = 0;
            foreach (var span in Spans)
            {
                using var font = span.Font();
                lineWidth += font.MeasureText(span.Content(page));
                lineHeight = Math.Max(lineHeight, font.Spacing);
            }
            return new SKSize(lineWidth, lineHeight);
        }

        public override void Draw(PageContext page, SKRect area)
        {
            var baseline = area.Top;
            foreach (var span in Spans)
            {
                using var font = span.Font();
                baseline = Math.Max(baseline, area.Top - font.Metrics.Ascent);
            }

            using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = true };
            var left = area.Left;
            foreach (var span in Spans)
            {
                using var font = span.Font();
                var text = span.Content(page);
                page.Canvas.DrawText(text, left, baseline, font, paint);
                left += font.MeasureText(text);
            }
        }
    }

    // A picture scaled to the width it is given, keeping its proportions.
    internal class ImageElement : Element
    {
        public SKImage Picture;

        public override SKSize Measure(PageContext page, float width) => new SKSize(width, width * Picture.Height / Picture.Width);

        public override void Draw(PageContext page, SKRect area) =>
            page.Canvas.DrawImage(Picture, SKRect.Create(area.Left, area.Top, area.Width, Measure(page, area.Width).Height));
    }
}
