namespace PdfImporter92
{
    /// <summary>
    /// A page extracted as an image file.
    /// </summary>
    internal sealed class iTextSharpPage
    {
        private int imageHeight;
        private string pagePath;

        /// <summary>
        /// Height of the page's image, in pixels.
        /// </summary>
        public int ImageHeight
        {
            get { return imageHeight; }
            set { imageHeight = value; }
        }

        /// <summary>
        /// The temporary image file that holds the page.
        /// </summary>
        public string PagePath
        {
            get { return pagePath; }
            set { pagePath = value; }
        }
    }

    /// <summary>
    /// Clockwise quarter turns of a page image.
    /// </summary>
    internal enum iTextSharpPageRotateType
    {
        ROTATE0,
        ROTATE90,
        ROTATE180,
        ROTATE270
    }
}
