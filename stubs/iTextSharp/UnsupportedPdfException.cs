// Replacement for iTextSharp 5 over iTextSharp.LGPLv2.Core: the error for a PDF feature that is not
// supported.
using System;

namespace iTextSharp.text.exceptions
{
    public class UnsupportedPdfException : Exception
    {
        public UnsupportedPdfException(string message) : base(message) { }
    }
}
