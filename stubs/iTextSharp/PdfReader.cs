// Replacement for iTextSharp 5 over iTextSharp.LGPLv2.Core: opens a document through the port's
// reader and decodes stream bytes with the port's filters.
extern alias Port;

using System.Collections.Generic;
using iTextSharp.text.exceptions;
using P = Port::iTextSharp.text.pdf;
using TiffFaxDecoder = Port::iTextSharp.text.pdf.codec.TiffFaxDecoder;

namespace iTextSharp.text.pdf
{
    public class PdfReader
    {
        private readonly P.PdfReader m_reader;

        public PdfReader(string filename)
        {
            m_reader = new P.PdfReader(filename);
        }

        public PdfReader(byte[] pdfIn)
        {
            m_reader = new P.PdfReader(pdfIn);
        }

        public int NumberOfPages { get { return m_reader.NumberOfPages; } }

        /// <summary>
        /// The page's content streams, decoded and joined; pages are numbered from 1.
        /// </summary>
        public byte[] GetPageContent(int pageNum)
        {
            return m_reader.GetPageContent(pageNum);
        }

        public PdfDictionary GetPageN(int pageNum)
        {
            return (PdfDictionary)PdfObject.Wrap(m_reader.GetPageN(pageNum));
        }

        public int GetPageRotation(int index)
        {
            return m_reader.GetPageRotation(index);
        }

        /// <summary>
        /// Resolves an indirect reference to the object it points at; any other object comes back
        /// as it is.
        /// </summary>
        public static PdfObject GetPdfObject(PdfObject obj)
        {
            return obj == null ? null : PdfObject.Wrap(P.PdfReader.GetPdfObject(obj.Port));
        }

        /// <summary>
        /// The stream's bytes with all of its filters applied.
        /// </summary>
        public static byte[] GetStreamBytes(PRStream stream)
        {
            return P.PdfReader.GetStreamBytes((P.PrStream)stream.Port);
        }

        /// <summary>
        /// The stream's bytes as stored in the document, still encoded.
        /// </summary>
        public static byte[] GetStreamBytesRaw(PRStream stream)
        {
            return P.PdfReader.GetStreamBytesRaw((P.PrStream)stream.Port);
        }

        /// <summary>
        /// Applies the dictionary's /Filter, a name or an array, in order, each with its entry of
        /// /DecodeParms. DCTDecode data is left as it is; a filter that is not known throws
        /// UnsupportedPdfException.
        /// </summary>
        public static byte[] DecodeBytes(byte[] b, PdfDictionary streamDictionary)
        {
            P.PdfDictionary dictionary = (P.PdfDictionary)streamDictionary.Port;
            List<P.PdfObject> filters = ToList(dictionary.Get(P.PdfName.Filter));
            List<P.PdfObject> parms = ToList(dictionary.Get(P.PdfName.Decodeparms));

            for (int i = 0; i < filters.Count; i++)
            {
                P.PdfName filter = (P.PdfName)P.PdfReader.GetPdfObject(filters[i]);
                P.PdfDictionary parm = i < parms.Count ? P.PdfReader.GetPdfObject(parms[i]) as P.PdfDictionary : null;

                if (P.PdfName.Flatedecode.Equals(filter))
                {
                    b = P.PdfReader.DecodePredictor(P.PdfReader.FlateDecode(b), parm);
                }
                else if (P.PdfName.Lzwdecode.Equals(filter))
                {
                    b = P.PdfReader.DecodePredictor(P.PdfReader.LzwDecode(b), parm);
                }
                else if (P.PdfName.Ccittfaxdecode.Equals(filter))
                {
                    b = DecodeCcittFax(b, parm, dictionary);
                }
                else if (!P.PdfName.Dctdecode.Equals(filter))
                {
                    throw new UnsupportedPdfException("The filter " + filter + " is not supported.");
                }
            }

            return b;
        }

        /// <summary>
        /// A name or a dictionary gives a list of one, an array its elements, nothing an empty list.
        /// </summary>
        private static List<P.PdfObject> ToList(P.PdfObject obj)
        {
            obj = P.PdfReader.GetPdfObject(obj);
            List<P.PdfObject> list = new List<P.PdfObject>();
            if (obj is P.PdfArray)
            {
                list.AddRange(((P.PdfArray)obj).ArrayList);
            }
            else if (obj != null && !obj.IsNull())
            {
                list.Add(obj);
            }
            return list;
        }

        /// <summary>
        /// Decodes CCITT fax data into rows of one bit a pixel, a set bit for black. K below zero
        /// is Group 4, K of zero Group 3 one-dimensional and K above zero Group 3 two-dimensional.
        /// </summary>
        private static byte[] DecodeCcittFax(byte[] b, P.PdfDictionary parm, P.PdfDictionary dictionary)
        {
            int k = 0;
            int columns = 1728;
            int rows = dictionary.GetAsNumber(P.PdfName.Height).IntValue;
            if (parm != null)
            {
                P.PdfNumber number = parm.GetAsNumber(P.PdfName.K);
                if (number != null) k = number.IntValue;
                number = parm.GetAsNumber(P.PdfName.Columns);
                if (number != null) columns = number.IntValue;
                number = parm.GetAsNumber(P.PdfName.Rows);
                if (number != null) rows = number.IntValue;
            }

            byte[] output = new byte[(columns + 7) / 8 * rows];
            TiffFaxDecoder decoder = new TiffFaxDecoder(1, columns, rows);
            if (k < 0)
            {
                decoder.DecodeT6(output, b, 0, rows, 0);
            }
            else if (k == 0)
            {
                decoder.Decode1D(output, b, 0, rows);
            }
            else
            {
                decoder.Decode2D(output, b, 0, rows, 1);
            }
            return output;
        }
    }
}
