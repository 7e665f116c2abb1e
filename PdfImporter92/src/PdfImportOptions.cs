namespace PdfImporter92
{
    /// <summary>
    /// What to import from a PDF, and from which pages.
    /// </summary>
    internal sealed class PdfImportOptions
    {
        /// <summary>
        /// Whether pages that are nothing but one image are extracted.
        /// </summary>
        public bool bImportImages;

        /// <summary>
        /// First page of the range, counted from 1.
        /// </summary>
        public int nFirstPage;

        /// <summary>
        /// Last page of the range; 0 means the last page of the document.
        /// </summary>
        public int nLastPage;
    }
}
