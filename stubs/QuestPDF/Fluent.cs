// Stand-in for the QuestPDF library (a layout engine and renderer, not served here):
// the fluent API of QuestPDF.Fluent, rendering A4 pages through SkiaSharp's PDF document.
using QuestPDF.Drawing;
using QuestPDF.Elements;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using SkiaSharp;

namespace QuestPDF.Fluent
{
    /// <summary>
    /// A document of pages, rendered as a PDF.
    /// </summary>
    public class Document : IDocument
    {
        private readonly List<PageDescriptor> _pages = new List<PageDescriptor>();
        private DocumentMetadata _metadata = new DocumentMetadata();

        public static Document Create(Action<DocumentContainer> handler)
        {
            var document = new Document();
            handler(new DocumentContainer { Pages = document._pages });
            return document;
        }

        public Document WithMetadata(DocumentMetadata metadata)
        {
            _metadata = metadata;
            return this;
        }

        public void GeneratePdf(Stream stream)
        {
            // The first pass counts the pages for the footers of the second.
            var totalPages = Render(Stream.Null, 0);
            Render(stream, totalPages);
        }

        private int Render(Stream stream, int totalPages)
        {
            var metadata = SKDocumentPdfMetadata.Default;
            metadata.Title = _metadata.Title;
            using var pdf = SKDocument.CreatePdf(stream, metadata);
            var page = new PageContext { Total = totalPages };
            foreach (var descriptor in _pages)
                descriptor.Render(pdf, page);
            pdf.Close();
            return page.Number;
        }
    }

    /// <summary>
    /// Takes the document's pages.
    /// </summary>
    public class DocumentContainer
    {
        internal List<PageDescriptor> Pages;

        public void Page(Action<PageDescriptor> handler)
        {
            var page = new PageDescriptor();
            handler(page);
            Pages.Add(page);
        }
    }

    /// <summary>
    /// A page's size, margin, header, content and footer; the content flows over as many pages as it needs.
    /// </summary>
    public class PageDescriptor
    {
        private const float PointsPerCentimetre = 72 / 2.54f;

        private readonly Container _header = new Container();
        private readonly Container _content = new Container();
        private readonly Container _footer = new Container();
        private PageSize _size;
        private float _margin;

        public void Size(PageSize size) => _size = size;

        // Centimetres are the only unit that the program uses.
        public void Margin(float value, Unit unit) => _margin = value * PointsPerCentimetre;

        public IContainer Header() => _header;

        public IContainer Content() => _content;

        public IContainer Footer() => _footer;

        internal void Render(SKDocument pdf, PageContext page)
        {
            var width = _size.Width - 2 * _margin;
            var bottom = _size.Height - _margin;
            do
            {
                page.Number++;
                page.Canvas = pdf.BeginPage(_size.Width, _size.Height);
                var header = _header.Measure(page, width).Height;
                var footer = _footer.Measure(page, width).Height;
                _header.Draw(page, SKRect.Create(_margin, _margin, width, header));
                _content.Draw(page, new SKRect(_margin, _margin + header, _margin + width, bottom - footer));
                _footer.Draw(page, new SKRect(_margin, bottom - footer, _margin + width, bottom));
                pdf.EndPage();
            }
            while (_content.HasMore);
        }
    }

    /// <summary>
    /// Items stacked top to bottom.
    /// </summary>
    public class ColumnDescriptor
    {
        internal ColumnElement Column;

        public IContainer Item()
        {
            var item = new Container();
            Column.Items.Add(item);
            return item;
        }
    }

    /// <summary>
    /// Items side by side: constant widths first, the rest shared by relative size.
    /// </summary>
    public class RowDescriptor
    {
        internal RowElement Row;

        public IContainer RelativeItem(float size = 1) => Add(null, size);

        public IContainer ConstantItem(float size) => Add(size, 0);

        private IContainer Add(float? constant, float relative)
        {
            var item = new Container();
            Row.Items.Add((constant, relative, item));
            return item;
        }
    }

    /// <summary>
    /// Cells placed left to right on a grid of relative column widths.
    /// </summary>
    public class TableDescriptor
    {
        internal TableElement Table;

        public void ColumnsDefinition(Action<TableColumnsDefinitionDescriptor> handler) =>
            handler(new TableColumnsDefinitionDescriptor { Table = Table });

        public ITableCellContainer Cell()
        {
            var cell = new TableCell();
            Table.Cells.Add(cell);
            return cell;
        }
    }

    /// <summary>
    /// A table's columns.
    /// </summary>
    public class TableColumnsDefinitionDescriptor
    {
        internal TableElement Table;

        public void RelativeColumn(float width) => Table.Columns.Add(width);
    }

    /// <summary>
    /// The spans of one line of text.
    /// </summary>
    public class TextDescriptor
    {
        internal TextElement Text;

        public TextSpanDescriptor Span(string text) => Add(_ => text);

        public TextSpanDescriptor CurrentPageNumber() => Add(page => page.Number.ToString());

        public TextSpanDescriptor TotalPages() => Add(page => page.Total.ToString());

        private TextSpanDescriptor Add(Func<PageContext, string> content)
        {
            var span = new TextSpan { Content = content };
            Text.Spans.Add(span);
            return new TextSpanDescriptor { Span = span };
        }
    }

    /// <summary>
    /// The style of a span of text.
    /// </summary>
    public class TextSpanDescriptor
    {
        internal TextSpan Span;

        public TextSpanDescriptor FontSize(float size)
        {
            Span.Size = size;
            return this;
        }

        public TextSpanDescriptor Bold()
        {
            Span.Bold = true;
            return this;
        }
    }

    /// <summary>
    /// The elements that a container can take.
    /// </summary>
    public static class ContainerExtensions
    {
        public static IContainer Border(this IContainer container, float width) =>
            container.WithBorder(b => b.Left = b.Top = b.Right = b.Bottom = width);

        public static IContainer BorderTop(this IContainer container, float width) => container.WithBorder(b => b.Top = width);

        public static IContainer BorderBottom(this IContainer container, float width) => container.WithBorder(b => b.Bottom = width);

        public static IContainer BorderColor(this IContainer container, string color) =>
            container.WithBorder(b => b.Color = SKColor.Parse(color));

        public static IContainer Background(this IContainer container, string color) =>
            container.Attach(new BackgroundElement { Color = SKColor.Parse(color) });

        public static IContainer Padding(this IContainer container, float value) =>
            container.Attach(new PaddingElement { Left = value, Top = value, Right = value, Bottom = value });

        public static IContainer PaddingTop(this IContainer container, float value) =>
            container.Attach(new PaddingElement { Top = value });

        public static IContainer AlignLeft(this IContainer container) => container.Attach(new AlignmentElement { Horizontal = 0 });

        public static IContainer AlignCenter(this IContainer container) => container.Attach(new AlignmentElement { Horizontal = 0.5f });

        public static IContainer AlignRight(this IContainer container) => container.Attach(new AlignmentElement { Horizontal = 1 });

        public static IContainer AlignMiddle(this IContainer container) => container.Attach(new AlignmentElement { Vertical = 0.5f });

        public static IContainer Height(this IContainer container, float value) => container.Attach(new HeightElement { Value = value });

        public static void Column(this IContainer container, Action<ColumnDescriptor> handler) =>
            handler(new ColumnDescriptor { Column = container.Attach(new ColumnElement()) });

        public static void Row(this IContainer container, Action<RowDescriptor> handler) =>
            handler(new RowDescriptor { Row = container.Attach(new RowElement()) });

        public static void Table(this IContainer container, Action<TableDescriptor> handler) =>
            handler(new TableDescriptor { Table = container.Attach(new TableElement()) });

        public static TextSpanDescriptor Text(this IContainer container, string text) =>
            new TextDescriptor { Text = container.Attach(new TextElement()) }.Span(text);

        public static void Text(this IContainer container, Action<TextDescriptor> handler) =>
            handler(new TextDescriptor { Text = container.Attach(new TextElement()) });

        public static void Image(this IContainer container, byte[] png) =>
            container.Attach(new ImageElement { Picture = SKImage.FromEncodedData(png) });

        public static void Component(this IContainer container, IComponent component) => component.Compose(container);

        public static ITableCellContainer ColumnSpan(this ITableCellContainer cell, int columns)
        {
            ((TableCell)cell).ColumnSpan = columns;
            return cell;
        }

        public static ITableCellContainer RowSpan(this ITableCellContainer cell, int rows)
        {
            ((TableCell)cell).RowSpan = rows;
            return cell;
        }

        /// <summary>
        /// A second Attach on the same container silently replaces its child in this stub. QuestPDF
        /// throws a compose exception when a single-child container is given a second element.
        /// </summary>
        private static T Attach<T>(this IContainer container, T element) where T : Element
        {
            ((Container)container).Child = element;
            return element;
        }

        private static IContainer WithBorder(this IContainer container, Action<BorderElement> set)
        {
            var border = container as BorderElement ?? container.Attach(new BorderElement());
            set(border);
            return border;
        }
    }
}
