// Stand-in for the QuestPDF package, which is not served here. It holds only the types and members
// that GalleryPdfExporter names. No served package lays out such documents, so setting the licence
// throws: the exporter then finds QuestPDF unavailable and writes the PDF with its own manual
// writer, and nothing below the licence is ever reached.

namespace QuestPDF
{
    public static class Settings
    {
        public static Infrastructure.LicenseType License
        {
            set => throw Fluent.Descriptor.Unavailable();
        }
    }
}

namespace QuestPDF.Infrastructure
{
    public enum LicenseType { Community }
}

namespace QuestPDF.Drawing
{
    public static class FontManager
    {
        public static void RegisterFont(Stream stream) => throw Fluent.Descriptor.Unavailable();
    }
}

namespace QuestPDF.Helpers
{
    public static class PageSizes
    {
        public static readonly float[] A4 = [595, 842];
    }

    public static class Colors
    {
        public static class Grey
        {
            public const string Lighten2 = "#EEEEEE";
        }
    }
}

namespace QuestPDF.Fluent
{
    public sealed class Document
    {
        public static Document Create(Action<Descriptor> handler) => throw Descriptor.Unavailable();
        public void GeneratePdf(Stream stream) => throw Descriptor.Unavailable();
    }

    /// <summary>
    /// Every page, container and text descriptor the exporter chains; none of them lays anything
    /// out here.
    /// </summary>
    public sealed class Descriptor
    {
        internal static NotSupportedException Unavailable() =>
            new("QuestPDF is not available in this build; GalleryPdfExporter writes the PDF itself.");

        public void Page(Action<Descriptor> handler) => throw Unavailable();
        public void Size(float[] size) => throw Unavailable();
        public void MarginHorizontal(float value) => throw Unavailable();
        public void MarginVertical(float value) => throw Unavailable();
        public void DefaultTextStyle(Func<Descriptor, Descriptor> style) => throw Unavailable();
        public Descriptor FontFamily(string name) => throw Unavailable();
        public Descriptor FontSize(float size) => throw Unavailable();
        public Descriptor SemiBold() => throw Unavailable();
        public Descriptor Header() => throw Unavailable();
        public Descriptor Content() => throw Unavailable();
        public Descriptor Footer() => throw Unavailable();
        public void Column(Action<Descriptor> handler) => throw Unavailable();
        public void Row(Action<Descriptor> handler) => throw Unavailable();
        public Descriptor Item() => throw Unavailable();
        public Descriptor RelativeItem(float size) => throw Unavailable();
        public Descriptor Border(float value) => throw Unavailable();
        public Descriptor BorderColor(string color) => throw Unavailable();
        public Descriptor Padding(float value) => throw Unavailable();
        public Descriptor PaddingTop(float value) => throw Unavailable();
        public Descriptor PaddingBottom(float value) => throw Unavailable();
        public Descriptor AlignCenter() => throw Unavailable();
        public Descriptor Width(float value) => throw Unavailable();
        public Descriptor Height(float value) => throw Unavailable();
        public void Image(byte[] image) => throw Unavailable();
        public Descriptor Text(string text) => throw Unavailable();
        public void Text(Action<Descriptor> content) => throw Unavailable();
        public void Span(string text) => throw Unavailable();
        public void CurrentPageNumber() => throw Unavailable();
        public void TotalPages() => throw Unavailable();
    }
}
