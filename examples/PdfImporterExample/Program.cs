/*
 * Reads the PDF named on the command line and extracts its image-only pages within an optional
 * range. The range starts at page 1 unless a second argument is given, and the last page defaults
 * to 0, which means the document's last page. An argument that is not a whole number makes
 * int.Parse throw.
 */
using System;
using System.Collections.Generic;
using iTextSharp.text.pdf;
using PdfImporter92;

namespace PdfImporterExample
{
    /// <summary>
    /// Extracts the pages of a PDF that are nothing but one image:
    /// PdfImporterExample file.pdf [first] [last]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: PdfImporterExample file.pdf [first] [last]");
                return 1;
            }

            PdfImportOptions options = new PdfImportOptions();
            options.bImportImages = true;
            options.nFirstPage = args.Length > 1 ? int.Parse(args[1]) : 1;
            options.nLastPage = args.Length > 2 ? int.Parse(args[2]) : 0;

            PdfReader reader = new PdfReader(args[0]);
            Console.WriteLine("{0}: {1} page(s)", args[0], reader.NumberOfPages);

            using (iTextSharpImageExtractor extractor = new iTextSharpImageExtractor(reader, options))
            {
                extractor.ExtractPDFPages();
                if (extractor.ExtractedPages.Count == 0)
                {
                    Console.WriteLine("No page was extracted.");
                }

                foreach (KeyValuePair<int, iTextSharpPage> pair in extractor.ExtractedPages)
                {
                    // Keys count from 0, so 1 is added to print page numbers from 1.
                    Console.WriteLine("Page {0}: image height {1}, file {2}", pair.Key + 1, pair.Value.ImageHeight, pair.Value.PagePath);
                }
            }

            return 0;
        }
    }
}
