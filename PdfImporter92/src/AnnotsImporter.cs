using iTextSharp.text.pdf;

namespace PdfImporter92
{
    /// <summary>
    /// Annotations of an imported page.
    /// </summary>
    internal static class AnnotsImporter
    {
        /// <summary>
        /// True when the page holds an annotation that is not brought in as an image: anything but
        /// a stamp, whose image is extracted, or the popup note that belongs to one.
        /// </summary>
        public static bool HasOtherAnnotations(PdfDictionary page)
        {
            PdfArray annots = page.GetAsArray(PdfName.ANNOTS);
            if (annots == null)
            {
                return false;
            }

            for (int i = 0; i < annots.Size; i++)
            {
                PdfName subtype = annots.GetAsDict(i).GetAsName(PdfName.SUBTYPE);
                if (!PdfName.STAMP.Equals(subtype) && !PdfName.POPUP.Equals(subtype))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
