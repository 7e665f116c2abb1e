// Replacement for iTextSharp 5 over iTextSharp.LGPLv2.Core: reads the objects and operators of a
// content stream through the port's tokeniser and parser.
extern alias Port;

using P = Port::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf
{
    public class PRTokeniser
    {
        private readonly P.PrTokeniser m_tokeniser;

        internal P.PrTokeniser Port { get { return m_tokeniser; } }

        public PRTokeniser(byte[] pdfIn)
        {
            m_tokeniser = new P.PrTokeniser(pdfIn);
        }
    }

    public class PdfContentParser
    {
        /// <summary>
        /// The type of the objects that hold an operator.
        /// </summary>
        public const int COMMAND_TYPE = P.PdfContentParser.COMMAND_TYPE;

        private readonly P.PdfContentParser m_parser;

        public PdfContentParser(PRTokeniser tokeniser)
        {
            m_parser = new P.PdfContentParser(tokeniser.Port);
        }

        /// <summary>
        /// Reads the next object or operator, null at the end of the content.
        /// </summary>
        public PdfObject ReadPRObject()
        {
            return PdfObject.Wrap(m_parser.ReadPrObject());
        }
    }
}
