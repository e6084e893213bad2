// Stand-in for the QuestPDF library (a layout engine and renderer, not served here):
// the types of QuestPDF.Infrastructure, QuestPDF.Helpers and QuestPDF.Drawing that the program uses.
namespace QuestPDF.Infrastructure
{
    /// <summary>
    /// A document ready to be rendered.
    /// </summary>
    public interface IDocument
    {
        void GeneratePdf(Stream stream);
    }

    /// <summary>
    /// A reusable piece of layout that composes itself into a container.
    /// </summary>
    public interface IComponent
    {
        void Compose(IContainer container);
    }

    /// <summary>
    /// A slot of the layout that takes one element.
    /// </summary>
    public interface IContainer
    {
    }

    /// <summary>
    /// A table's cell, which may span several columns and rows.
    /// </summary>
    public interface ITableCellContainer : IContainer
    {
    }

    /// <summary>
    /// Units of length.
    /// </summary>
    public enum Unit
    {
        Centimetre
    }
}

namespace QuestPDF.Helpers
{
    /// <summary>
    /// A page's size in points.
    /// </summary>
    public class PageSize
    {
        public PageSize(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; }
        public float Height { get; }
    }

    /// <summary>
    /// Standard page sizes.
    /// </summary>
    public static class PageSizes
    {
        public static PageSize A4 => new PageSize(595.28f, 841.89f);
    }
}

namespace QuestPDF.Drawing
{
    /// <summary>
    /// The PDF's document information.
    /// </summary>
    public class DocumentMetadata
    {
        public string Title { get; set; }
    }
}
