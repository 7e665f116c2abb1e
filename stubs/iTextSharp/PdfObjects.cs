// Replacement for iTextSharp 5 over iTextSharp.LGPLv2.Core: the PDF object types that PdfImporter92
// reads, each wrapping the port's object of the same kind.
extern alias Port;

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using P = Port::iTextSharp.text.pdf;

namespace iTextSharp.text.pdf
{
    /// <summary>
    /// Base of the wrappers. One port object always gives back the same wrapper, so that reference
    /// comparisons and interned names hold as they do in iTextSharp 5.
    /// </summary>
    public class PdfObject
    {
        public const int NAME = P.PdfObject.NAME;

        private static readonly ConditionalWeakTable<P.PdfObject, PdfObject> m_wrappers = new ConditionalWeakTable<P.PdfObject, PdfObject>();

        private readonly P.PdfObject m_object;

        internal P.PdfObject Port { get { return m_object; } }

        internal PdfObject(P.PdfObject obj)
        {
            m_object = obj;
        }

        public int Type { get { return m_object.Type; } }

        public override string ToString()
        {
            return m_object.ToString();
        }

        /// <summary>
        /// Returns the wrapper of a port object, null for null.
        /// </summary>
        internal static PdfObject Wrap(P.PdfObject obj)
        {
            return obj == null ? null : m_wrappers.GetValue(obj, Create);
        }

        private static PdfObject Create(P.PdfObject obj)
        {
            if (obj is P.PrStream) return new PRStream((P.PrStream)obj);
            if (obj is P.PdfDictionary) return new PdfDictionary((P.PdfDictionary)obj);
            if (obj is P.PdfArray) return new PdfArray((P.PdfArray)obj);
            if (obj is P.PdfName) return new PdfName((P.PdfName)obj);
            if (obj is P.PdfNumber) return new PdfNumber((P.PdfNumber)obj);
            if (obj is P.PdfString) return new PdfString((P.PdfString)obj);
            if (obj is P.PdfBoolean) return new PdfBoolean((P.PdfBoolean)obj);
            if (obj is P.PdfIndirectReference) return new PdfIndirectReference((P.PdfIndirectReference)obj);
            // Any other port type wraps as a plain PdfObject. This includes the operators that
            // PdfContentParser reads and the null object. iTextSharp 5 gives these their own
            // classes, such as PdfLiteral and PdfNull, whereas here only Type and ToString tell
            // them apart.
            return new PdfObject(obj);
        }
    }

    public class PdfName : PdfObject
    {
        public static readonly PdfName ANNOTS = Name(P.PdfName.Annots);
        public static readonly PdfName BITSPERCOMPONENT = Name(P.PdfName.Bitspercomponent);
        public static readonly PdfName BLACKIS1 = Name(P.PdfName.Blackis1);
        public static readonly PdfName CALGRAY = Name(P.PdfName.Calgray);
        public static readonly PdfName CALRGB = Name(P.PdfName.Calrgb);
        public static readonly PdfName CCITTFAXDECODE = Name(P.PdfName.Ccittfaxdecode);
        public static readonly PdfName COLORSPACE = Name(P.PdfName.Colorspace);
        public static readonly PdfName DCTDECODE = Name(P.PdfName.Dctdecode);
        public static readonly PdfName DECODE = Name(P.PdfName.Decode);
        public static readonly PdfName DECODEPARMS = Name(P.PdfName.Decodeparms);
        public static readonly PdfName DEFAULTRGB = Name(P.PdfName.Defaultrgb);
        public static readonly PdfName DEVICECMYK = Name(P.PdfName.Devicecmyk);
        public static readonly PdfName DEVICEGRAY = Name(P.PdfName.Devicegray);
        public static readonly PdfName DEVICERGB = Name(P.PdfName.Devicergb);
        public static readonly PdfName EXTGSTATE = Name(P.PdfName.Extgstate);
        public static readonly PdfName FILTER = Name(P.PdfName.Filter);
        public static readonly PdfName FLATEDECODE = Name(P.PdfName.Flatedecode);
        public static readonly PdfName FONT = Name(P.PdfName.Font);
        public static readonly PdfName HEIGHT = Name(P.PdfName.Height);
        public static readonly PdfName ICCBASED = Name(P.PdfName.Iccbased);
        public static readonly PdfName IMAGE = Name(P.PdfName.Image);
        public static readonly PdfName INDEXED = Name(P.PdfName.Indexed);
        public static readonly PdfName LZWDECODE = Name(P.PdfName.Lzwdecode);
        public static readonly PdfName N = Name(P.PdfName.N);
        public static readonly PdfName POPUP = Name(P.PdfName.Popup);
        public static readonly PdfName RESOURCES = Name(P.PdfName.Resources);
        public static readonly PdfName SEPARATION = Name(P.PdfName.Separation);
        public static readonly PdfName STAMP = Name(P.PdfName.Stamp);
        public static readonly PdfName SUBTYPE = Name(P.PdfName.Subtype);
        public static readonly PdfName WIDTH = Name(P.PdfName.Width);
        public static readonly PdfName XOBJECT = Name(P.PdfName.Xobject);

        public PdfName(string name) : base(new P.PdfName(name)) { }

        internal PdfName(P.PdfName name) : base(name) { }

        private static PdfName Name(P.PdfName name)
        {
            return (PdfName)Wrap(name);
        }

        /// <summary>
        /// Two names are equal when they hold the same characters.
        /// </summary>
        public override bool Equals(object obj)
        {
            PdfName name = obj as PdfName;
            return name != null && Port.Equals(name.Port);
        }

        public override int GetHashCode()
        {
            return Port.GetHashCode();
        }
    }

    public class PdfDictionary : PdfObject
    {
        internal PdfDictionary(P.PdfDictionary dictionary) : base(dictionary) { }

        private P.PdfDictionary Dictionary { get { return (P.PdfDictionary)Port; } }

        /// <summary>
        /// A new list of wrapped keys is built on each read, so keys added or removed afterwards do
        /// not show in it. iTextSharp 5, by contrast, returns the dictionary's own live key
        /// collection.
        /// </summary>
        public ICollection<PdfName> Keys
        {
            get
            {
                List<PdfName> keys = new List<PdfName>();
                foreach (P.PdfName key in Dictionary.Keys)
                {
                    keys.Add((PdfName)Wrap(key));
                }
                return keys;
            }
        }

        public PdfObject GetDirectObject(PdfName key)
        {
            return Wrap(Dictionary.GetDirectObject((P.PdfName)key.Port));
        }

        public PdfDictionary GetAsDict(PdfName key)
        {
            return (PdfDictionary)Wrap(Dictionary.GetAsDict((P.PdfName)key.Port));
        }

        public PdfArray GetAsArray(PdfName key)
        {
            return (PdfArray)Wrap(Dictionary.GetAsArray((P.PdfName)key.Port));
        }

        public PdfName GetAsName(PdfName key)
        {
            return (PdfName)Wrap(Dictionary.GetAsName((P.PdfName)key.Port));
        }

        public PdfNumber GetAsNumber(PdfName key)
        {
            return (PdfNumber)Wrap(Dictionary.GetAsNumber((P.PdfName)key.Port));
        }

        public PdfBoolean GetAsBoolean(PdfName key)
        {
            return (PdfBoolean)Wrap(Dictionary.GetAsBoolean((P.PdfName)key.Port));
        }

        public PdfIndirectReference GetAsIndirectObject(PdfName key)
        {
            return (PdfIndirectReference)Wrap(Dictionary.GetAsIndirectObject((P.PdfName)key.Port));
        }
    }

    /// <summary>
    /// A stream read from a document: its dictionary, with the bytes left in the reader.
    /// </summary>
    public class PRStream : PdfDictionary
    {
        internal PRStream(P.PrStream stream) : base(stream) { }
    }

    public class PdfArray : PdfObject
    {
        internal PdfArray(P.PdfArray array) : base(array) { }

        private P.PdfArray Array { get { return (P.PdfArray)Port; } }

        public int Size { get { return Array.Size; } }

        public PdfObject GetDirectObject(int idx)
        {
            return Wrap(Array.GetDirectObject(idx));
        }

        public PdfDictionary GetAsDict(int idx)
        {
            return (PdfDictionary)Wrap(Array.GetAsDict(idx));
        }

        public PdfName GetAsName(int idx)
        {
            return (PdfName)Wrap(Array.GetAsName(idx));
        }

        public PdfNumber GetAsNumber(int idx)
        {
            return (PdfNumber)Wrap(Array.GetAsNumber(idx));
        }
    }

    public class PdfNumber : PdfObject
    {
        internal PdfNumber(P.PdfNumber number) : base(number) { }

        public int IntValue { get { return ((P.PdfNumber)Port).IntValue; } }

        public float FloatValue { get { return ((P.PdfNumber)Port).FloatValue; } }
    }

    public class PdfString : PdfObject
    {
        internal PdfString(P.PdfString str) : base(str) { }

        public byte[] GetBytes()
        {
            return ((P.PdfString)Port).GetBytes();
        }
    }

    public class PdfBoolean : PdfObject
    {
        internal PdfBoolean(P.PdfBoolean value) : base(value) { }

        public bool BooleanValue { get { return ((P.PdfBoolean)Port).BooleanValue; } }
    }

    public class PdfIndirectReference : PdfObject
    {
        internal PdfIndirectReference(P.PdfIndirectReference reference) : base(reference) { }
    }
}
