/*
 * Tests that write tiny one-page PDFs as text, open them through PdfReader, and check several
 * parts of the importer. They cover iTextSharpImageExtractor.ImageEquals and two of the
 * extractor's private steps, called by reflection: finding the page's image XObject and reading
 * its placement scales from the content bytes. They also cover AnnotsImporter.HasOtherAnnotations.
 */
using System.Reflection;
using System.Text;
using iTextSharp.text.pdf;
using PdfImporter92;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The rules of the PDF importer that run without WPF: image comparison and the annotations that
    /// keep a page from being imported as one image.
    /// </summary>
    public class PdfImporterTests
    {
        /// <summary>
        /// A one-page PDF whose page holds the given entries, with the objects that follow it
        /// numbered from 4.
        /// </summary>
        private static PdfReader Pdf(string pageEntries, params string[] objects)
        {
            StringBuilder sb = new StringBuilder("%PDF-1.4\n");
            // Objects 1 to 3 are the catalog, page tree and page, so the first extra object is
            // object 4 and "4 0 R" points at it.
            string[] all = new string[3 + objects.Length];
            all[0] = "<< /Type /Catalog /Pages 2 0 R >>";
            all[1] = "<< /Type /Pages /Kids [3 0 R] /Count 1 >>";
            all[2] = "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 10 10] " + pageEntries + " >>";
            objects.CopyTo(all, 3);

            // Each xref line is 20 bytes. The offset is taken before the object is appended, and
            // with ASCII text one character is one byte, so sb.Length is the object's byte offset.
            StringBuilder xref = new StringBuilder("0000000000 65535 f \n");
            for (int i = 0; i < all.Length; i++)
            {
                xref.AppendFormat("{0:D10} 00000 n \n", sb.Length);
                sb.AppendFormat("{0} 0 obj\n{1}\nendobj\n", i + 1, all[i]);
            }
            // startxref must give the offset of the "xref" keyword. /Size counts object 0 too, so
            // with two extra objects there are five objects and /Size is 6.
            int start = sb.Length;
            sb.AppendFormat("xref\n0 {0}\n{1}trailer\n<< /Size {0} /Root 1 0 R >>\nstartxref\n{2}\n%%EOF\n", all.Length + 1, xref, start);
            return new PdfReader(Encoding.ASCII.GetBytes(sb.ToString()));
        }

        private static string Image(string entries)
        {
            // Every image stream is empty, so comparisons can differ only by dictionary entries.
            return "<< /Type /XObject /Subtype /Image " + entries + " /Length 0 >>\nstream\n\nendstream";
        }

        /// <summary>
        /// Reads two images from a page's resources, as the extractor does, and compares them.
        /// </summary>
        private static bool ImagesEqual(string one, string two)
        {
            PdfReader reader = Pdf("/Resources << /XObject << /Im1 4 0 R /Im2 5 0 R >> >>", Image(one), Image(two));
            PdfDictionary xobj = reader.GetPageN(1).GetAsDict(PdfName.RESOURCES).GetAsDict(PdfName.XOBJECT);
            // GetAsIndirectObject yields the reference, and GetPdfObject resolves it to the image
            // dictionary.
            PdfDictionary imgOne = (PdfDictionary)PdfReader.GetPdfObject(xobj.GetAsIndirectObject(new PdfName("Im1")));
            PdfDictionary imgTwo = (PdfDictionary)PdfReader.GetPdfObject(xobj.GetAsIndirectObject(new PdfName("Im2")));
            return iTextSharpImageExtractor.ImageEquals(imgOne, imgTwo);
        }

        private const string Flate = "/Filter /FlateDecode /Width 20 /Height 10 /BitsPerComponent 8";

        [Fact]
        public void ImagesWithTheSameFilterSizeAndBitsAreEqual()
        {
            Assert.True(ImagesEqual(Flate, Flate));
        }

        [Fact]
        public void ImagesOfAnotherWidthAreNotEqual()
        {
            Assert.False(ImagesEqual(Flate, "/Filter /FlateDecode /Width 21 /Height 10 /BitsPerComponent 8"));
        }

        [Fact]
        public void ImageWithoutBitsPerComponentIsNotEqual()
        {
            Assert.False(ImagesEqual(Flate, "/Filter /FlateDecode /Width 20 /Height 10"));
        }

        [Fact]
        public void ImagesWithAnUnsupportedFilterAreNotEqual()
        {
            // The two dictionaries are identical, yet they must compare unequal because their
            // filter is not one the comparison accepts.
            string runLength = "/Filter /RunLengthDecode /Width 20 /Height 10 /BitsPerComponent 8";
            Assert.False(ImagesEqual(runLength, runLength));
        }

        /// <summary>
        /// Calls one of the extractor's own steps, which run here without WPF.
        /// </summary>
        private static object Step(string name, params object[] args)
        {
            // GetMethod returns null if no private static method has this name, and the Invoke
            // call then throws.
            MethodInfo method = typeof(iTextSharpImageExtractor).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static);
            return method.Invoke(null, args);
        }

        private const string Form = "<< /Type /XObject /Subtype /Form /BBox [0 0 1 1] /Resources << >> /Length 0 >>\nstream\n\nendstream";

        [Fact]
        public void ThePagesOnlyImageIsFoundBesideOrInsideAForm()
        {
            PdfReader beside = Pdf("/Resources << /XObject << /Im1 4 0 R /Fm1 5 0 R >> >>", Image(Flate), Form);
            PdfReader inside = Pdf("/Resources << /XObject << /Fm1 4 0 R >> >>",
                "<< /Type /XObject /Subtype /Form /BBox [0 0 1 1] /Resources << /XObject << /Im1 5 0 R >> >> /Length 0 >>\nstream\n\nendstream", Image(Flate));
            foreach (PdfReader reader in new PdfReader[] { beside, inside })
            {
                // The second element stands for an out parameter. Invoke writes the value back
                // into args[1], which is how the image's resource name is read after the call.
                object[] args = new object[] { reader.GetPageN(1), null };
                PdfDictionary found = (PdfDictionary)Step("FindImageInPDFDictionary", args);
                Assert.Equal(PdfName.IMAGE, found.GetAsName(PdfName.SUBTYPE));
                Assert.Equal(new PdfName("Im1"), args[1]);
            }
        }

        [Fact]
        public void PlacementScalesFollowTheImagesAxes()
        {
            // cm premultiplies the current matrix. In the first string, rotation then scale gives
            // a=0, b=-600, c=800, d=0; the second gives b=600, c=-800. Both axis vectors, (a,b)
            // and (c,d), have lengths 600 and 800, so the expected scales are positive despite the
            // signs.
            string[] contents = new string[]
            {
                "q 0 -1 1 0 0 0 cm 600 0 0 800 0 0 cm /Im1 Do Q",
                "q 0 600 -800 0 0 0 cm /Im1 Do Q"
            };
            foreach (string content in contents)
            {
                object ctm = Step("ParseCTM", Encoding.ASCII.GetBytes(content), new PdfName("Im1"));
                Assert.Equal(600f, ctm.GetType().GetProperty("XScale").GetValue(ctm, null));
                Assert.Equal(800f, ctm.GetType().GetProperty("YScale").GetValue(ctm, null));
            }
        }

        [Fact]
        public void StampWithItsPopupIsNoOtherAnnotation()
        {
            // The popup is a direct dictionary whose /Parent is the stamp, object 4; the stamp
            // together with its own popup counts as no other annotation.
            PdfReader reader = Pdf("/Annots [4 0 R << /Subtype /Popup /Parent 4 0 R >>]", "<< /Subtype /Stamp /Rect [0 0 5 5] >>");
            Assert.False(AnnotsImporter.HasOtherAnnotations(reader.GetPageN(1)));
        }

        [Fact]
        public void LinkIsAnOtherAnnotation()
        {
            PdfReader reader = Pdf("/Annots [<< /Subtype /Link /Rect [0 0 5 5] >>]");
            Assert.True(AnnotsImporter.HasOtherAnnotations(reader.GetPageN(1)));
        }

        [Fact]
        public void PageWithoutAnnotsHasNoOtherAnnotation()
        {
            // A page without /Annots has nothing that counts as another annotation.
            Assert.False(AnnotsImporter.HasOtherAnnotations(Pdf("").GetPageN(1)));
        }
    }
}
