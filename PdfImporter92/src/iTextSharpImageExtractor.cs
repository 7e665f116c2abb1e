/*
 * Turns PDF pages that hold nothing but one placed image into temporary image files, and offers
 * static helpers that do the same for annotation images. ExtractPDFPages walks the page range set
 * in the options. For each page, ExtractPDFPageImage first rejects the page if its content stream
 * or resources show text, drawing, graphic-state settings or other annotations, then looks for
 * exactly one image XObject. ExtractPDFImage reads the placement matrix from the cm operators
 * before that image's name, decodes the stream according to its filter and color space, and builds
 * a WPF bitmap with a matching DPI. It then rotates or mirrors the bitmap and writes it with a
 * PNG, TIFF or JPEG encoder to a file from Path.GetTempFileName. Each page that succeeds lands in
 * ExtractedPages, keyed by zero-based page index, with its image height and temp file path; a page
 * that fails is skipped without notice.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using iTextSharp;
using iTextSharp.text;
using iTextSharp.text.exceptions;
using iTextSharp.text.pdf;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PdfImporter92
{
    /// <summary>
    /// A class to extract images from PDF pages, compatible with iTextSharp 3.x.
    /// </summary>
    internal sealed class iTextSharpImageExtractor : IDisposable
    {
        /// <summary>
        /// Set by the constructor and set to null by Dispose; ExtractPDFPages reads both fields, so
        /// it has to run before Dispose.
        /// </summary>
        private PdfReader pdfReader = null;
        private PdfImportOptions options = null;

        /// <summary>
        /// Returns the live dictionary rather than a copy, so callers see it refilled by each
        /// ExtractPDFPages call. Keys are page numbers minus one; each value holds an image height
        /// and a temp file path.
        /// </summary>
        public IDictionary<int, iTextSharpPage> ExtractedPages
        {
            get { return extractedPages; }
        }
        private Dictionary<int, iTextSharpPage> extractedPages = new Dictionary<int, iTextSharpPage>();

        #region Constructors

        /// <summary>
        /// Only stores the reader and the options; no page is read until ExtractPDFPages is called.
        /// </summary>
        public iTextSharpImageExtractor(PdfReader pdfReader, PdfImportOptions options)
        {
            if (pdfReader == null)
            {
                throw new ArgumentNullException("pdfReader");
            }

            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            this.pdfReader = pdfReader;
            this.options = options;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Looks in the page's own Resources for an XObject dictionary and hands it to the
        /// recursive search with a running count of zero. Returns null when there is no Resources
        /// or no XObject dictionary, or when there is not exactly one image. In that last case
        /// imgName can still be set, because the search records each image name it meets.
        /// </summary>
        private static PdfDictionary FindImageInPDFDictionary(PdfDictionary pg, out PdfName imgName)
        {
            imgName = null;

            PdfDictionary resources = pg.GetAsDict(PdfName.RESOURCES);

            if (resources != null)
            {
                PdfDictionary xobj = resources.GetAsDict(PdfName.XOBJECT);
                int imgCount = 0;
                return FindImageInSubPDFDictionary(xobj, ref imgCount, ref imgName);
            }

            return null;
        }

        /// <summary>
        /// Walks every entry of an XObject dictionary and descends into any XObject that carries
        /// its own Resources/XObject, such as a form. Images found at every depth add to one shared
        /// count, and a dictionary is returned only when the caller's running total ends at exactly
        /// 1. Example: if a page's only XObject is a form holding one image, the nested call totals
        /// 1; the form itself is not an image, so the outer total is also 1 and the image is
        /// returned. Two images anywhere give 2 and null.
        /// </summary>
        private static PdfDictionary FindImageInSubPDFDictionary(PdfDictionary xobj, ref int imgCount, ref PdfName imgName) 
        {
            if (xobj != null) 
            {
                // Counts the images met at this level plus those added by nested calls, which
                // receive this variable by reference as their running total.
                int nTempImgCount = 0;
                PdfDictionary tempImgDic = null;
                foreach (PdfName name in xobj.Keys) 
                {
                    PdfIndirectReference iref = xobj.GetAsIndirectObject(name);
                    // Entries stored directly rather than as indirect references are skipped.
                    if (iref == null) continue;

                    PdfDictionary imgDic = PdfReader.GetPdfObject(iref) as PdfDictionary;
                    // Only an image dictionary is recorded, here or from a nested form; when the
                    // count is exactly 1 it is returned.
                    if (imgDic != null)
                    {
                        PdfDictionary subResources = imgDic.GetAsDict(PdfName.RESOURCES);
                        if (subResources != null)
                        {
                            PdfDictionary subXobj = subResources.GetAsDict(PdfName.XOBJECT);
                            // Skips a form whose XObject dictionary is the very instance being
                            // walked, which would otherwise recurse into itself without end.
                            if (ReferenceEquals(subXobj, xobj))
                            {
                                continue;
                            }

                            // The nested call adds its finds to nTempImgCount and returns a
                            // dictionary only if that total is exactly 1 at that moment, so an
                            // image found earlier at this level makes it return null.
                            PdfDictionary subImgDic = FindImageInSubPDFDictionary(subXobj, ref nTempImgCount, ref imgName);
                            if (subImgDic != null)
                            {
                                tempImgDic = subImgDic;
                            }
                        }

                        // A form is searched but never counted; only entries whose Subtype is
                        // Image raise the count, and the last such image found at any depth
                        // supplies imgName.
                        PdfName subtype = imgDic.GetAsName(PdfName.SUBTYPE);
                        if (PdfName.IMAGE.Equals(subtype))
                        {
                            nTempImgCount++;
                            imgName = name;
                            tempImgDic = imgDic;
                        }
                    }

                    // Once two images are known the result is null whatever follows, so the walk
                    // stops.
                    if (nTempImgCount > 1)
                    {
                        break;
                    }
                }

                imgCount = imgCount + nTempImgCount;
                if (imgCount == 1)
                {
                    return tempImgDic;
                }
            }

            return null;
        }

        /// <summary>
        /// Applies the rotation first and the mirror second, each as its own TransformedBitmap
        /// wrapped around the previous source, so the mirror acts on the already turned image. With
        /// ROTATE0 and NONE the input is returned unchanged.
        /// </summary>
        private static BitmapSource TransferImage(BitmapSource bmpSource, iTextSharpPageRotateType rotateType, iTextSharpPageFlipType flipType)
        {
            if (rotateType != iTextSharpPageRotateType.ROTATE0)
            {
                TransformedBitmap transformedBitmap = new TransformedBitmap();
                transformedBitmap.BeginInit();
                transformedBitmap.Source = bmpSource;
                // Any value other than the three quarter turns keeps the angle at 0.
                int angle = 0;
                switch (rotateType)
                {
                    case iTextSharpPageRotateType.ROTATE90:
                        angle = 90;
                        break;
                    case iTextSharpPageRotateType.ROTATE180:
                        angle = 180;
                        break;
                    case iTextSharpPageRotateType.ROTATE270:
                        angle = 270;
                        break;
                }

                transformedBitmap.Transform = new RotateTransform(angle);
                transformedBitmap.EndInit();
                bmpSource = transformedBitmap;
            }

            if (flipType != iTextSharpPageFlipType.NONE)
            {
                TransformedBitmap transformedBitmap = new TransformedBitmap();
                transformedBitmap.BeginInit();
                transformedBitmap.Source = bmpSource;
                // A Y scale of -1 mirrors top to bottom; an X scale of -1 mirrors left to right.
                switch (flipType)
                {
                    case iTextSharpPageFlipType.Vertical:
                        transformedBitmap.Transform = new ScaleTransform(1, -1);
                        break;
                    case iTextSharpPageFlipType.Horizontal:
                        transformedBitmap.Transform = new ScaleTransform(-1, 1);
                        break;
                }

                transformedBitmap.EndInit();
                bmpSource = transformedBitmap;
            }

            return bmpSource;
        }

        /// <summary>
        /// Colorant name that selects the inverted grey palette for 8-bit Separation images.
        /// </summary>
        private static readonly PdfName MY_BLACK = new PdfName("Black");

        /// <summary>
        /// Encoder choice for Flate-compressed images; UNKNOWN leaves that path with no encoder, so
        /// extraction reports false.
        /// </summary>
        private enum iTextSharpImageType
        {
            UNKNOWN,
            PNG,
            TIFF,
            JPEG
        }

        /// <summary>
        /// Maps an image color space to a component count per pixel, written to colors, and to an
        /// encoder type; for Separation Black and Indexed spaces it also fills palette. Cases it
        /// does not match return UNKNOWN and leave colors as passed in, which is 1 from
        /// ExtractPDFImage. Example: DeviceRGB at 8 bits gives colors 3 and JPEG, so the caller's
        /// bpp becomes 24; DeviceRGB at 4 bits gives UNKNOWN.
        /// </summary>
        private static iTextSharpImageType FindColorspace(PdfObject colorspace, int bpp, bool allowIndexed, ref int colors, ref byte[] palette)
        {
            iTextSharpImageType imgType = iTextSharpImageType.UNKNOWN;
            // A missing color space with one bit per component, as in a stencil mask, is read as a
            // single grey channel.
            if (colorspace == null && bpp == 1)
            {
                colors = 1;
                imgType = iTextSharpImageType.PNG;
            }
            else if (PdfName.DEVICEGRAY.Equals(colorspace))
            {
                colors = 1;
                imgType = iTextSharpImageType.PNG;
            }
            else if (PdfName.DEFAULTRGB.Equals(colorspace) || PdfName.DEVICERGB.Equals(colorspace))
            {
                if (bpp == 8 || bpp == 16)
                {
                    colors = 3;
                    imgType = iTextSharpImageType.JPEG;
                }
            }
            else if (colorspace is PdfArray)
            {
                PdfArray ca = (PdfArray)colorspace;
                PdfObject family = ca.GetDirectObject(0);
                if (PdfName.CALGRAY.Equals(family))
                {
                    colors = 1;
                    imgType = iTextSharpImageType.PNG;
                }
                else if (PdfName.CALRGB.Equals(family))
                {
                    if (bpp == 8 || bpp == 16)
                    {
                        colors = 3;
                        imgType = iTextSharpImageType.JPEG;
                    }
                }
                else if (PdfName.ICCBASED.Equals(family))
                {
                    // The second array element has to be the ICC stream; its N entry gives the
                    // component count. Counts other than 1 and 3, such as 4, fall through to
                    // UNKNOWN.
                    PRStream pr = (PRStream)ca.GetDirectObject(1);
                    int n = pr.GetAsNumber(PdfName.N).IntValue;
                    if (n == 1)
                    {
                        colors = 1;
                        imgType = iTextSharpImageType.PNG;
                    }
                    else if (n == 3)
                    {
                        colors = 3;
                        imgType = iTextSharpImageType.JPEG;
                    }
                }
                else if (PdfName.SEPARATION.Equals(family))
                {
                    // Only 8-bit Separation is handled, and colors keeps its passed value. A
                    // colorant other than Black leaves palette null, so the caller falls back to
                    // the Gray256 indexed palette.
                    if (bpp == 8)
                    {
                        PdfName name = ca.GetAsName(1);
                        if (MY_BLACK.Equals(name))
                        {
                            // The 768 bytes are 256 RGB triplets running from 255 down to 0, so
                            // index 0 (no ink) is white and index 255 (full ink) is black.
                            palette = new byte[768];
                            int i = 0;
                            int j = 255;
                            while (i < palette.Length)
                            {
                                palette[i] = (byte)j;
                                palette[i + 1] = (byte)j;
                                palette[i + 2] = (byte)j;
                                i += 3;
                                --j;
                            }
                        }
                        imgType = iTextSharpImageType.TIFF;
                    }
                }
                else if (allowIndexed && PdfName.INDEXED.Equals(family))
                {
                    // lTable only absorbs the base space's own palette and is then discarded;
                    // passing allowIndexed as false keeps an Indexed base from being accepted.
                    byte[] lTable = null;
                    // The base space must be one that maps to JPEG, which means 3-component
                    // RGB-like. The lookup table is then read as RGB triplets of 8-bit components,
                    // whatever the index depth.
                    if(FindColorspace(ca.GetDirectObject(1), 8, false, ref colors, ref lTable) == iTextSharpImageType.JPEG)
                    {
                        // Element 3 is the lookup table, stored either as a string or as a stream;
                        // any other form leaves palette null and the result UNKNOWN.
                        PdfObject directObj = ca.GetDirectObject(3);
                        if (directObj is PdfString)
                        {
                            palette = ((PdfString)directObj).GetBytes();
                        }
                        else if (directObj is PRStream)
                        {
                            palette = PdfReader.GetStreamBytes((PRStream)directObj);
                        }

                        // Each pixel is a single index whatever the base space, so the count is
                        // reset to 1 after the recursive call set it to 3.
                        colors = 1;
                        if(palette != null)
                        {
                            imgType = iTextSharpImageType.TIFF;
                        }
                    }
                }
                
            }

            return imgType;
        }

        /// <summary>
        /// Reports whether the page's own Resources hold a Font dictionary; any font resource
        /// disqualifies the page, whether the content uses it or not.
        /// </summary>
        private static bool CheckFont(PdfDictionary pg)
        {
            PdfDictionary resources = pg.GetAsDict(PdfName.RESOURCES);

            if (resources != null)
            {
                PdfDictionary font = resources.GetAsDict(PdfName.FONT);
                return font != null;
            }

            return false;
        }

        /// <summary>
        /// Same test for an ExtGState dictionary in the page's own Resources.
        /// </summary>
        private static bool CheckExtGState(PdfDictionary pg)
        {
            PdfDictionary resources = pg.GetAsDict(PdfName.RESOURCES);

            if (resources != null)
            {
                PdfDictionary extGState = resources.GetAsDict(PdfName.EXTGSTATE);
                return extGState != null;
            }

            return false;
        }

        /// <summary>
        /// Decides from the content stream, turned into text with Encoding.Default, whether the
        /// page draws more than an image; true rejects the page. When BT occurs, the stream is
        /// split at each BT, and each piece is split again at ET so the text object body and what
        /// follows it are checked apart. Graphic-state operators are looked for only when the
        /// stream has no BT at all. Example: q 600 0 0 800 0 0 cm /Im0 Do Q has no BT and matches
        /// none of the case-sensitive graphic-state words, so the result is false.
        /// </summary>
        private static bool CheckPDFPageContents(byte[] contentsBytes)
        {
            bool bHasText = false;
            bool bLoseOtherGraphicState = false;
            bool bHasGraphicState = false;
            string testString = Encoding.Default.GetString(contentsBytes);
            if (Regex.IsMatch(testString, TextBeginKey))
            {
                Regex regex = new Regex(TextBeginKey);
                string[] split_texts = regex.Split(testString);
                foreach (string textString in split_texts)
                {
                    Regex regexEnd = new Regex(TextEndKey);
                    string[] subStrings = regexEnd.Split(textString);
                    if (subStrings.Length > 0)
                    {
                        // Any Tj or TJ inside a text object marks the page as having text.
                        if (StringContainsTextKey(subStrings[0]))
                        {
                            bHasText = true;
                            break;
                        }

                        // The part after a single ET, or a piece with no ET such as the one before
                        // the first BT, is checked for other operators. When a split piece contains
                        // more than one ET, that check is skipped.
                        if (subStrings.Length > 2 || !StringContainsOtherKeys(subStrings[subStrings.Length - 1]))
                        {
                            continue;
                        }

                        bLoseOtherGraphicState = true;
                        break;
                    }

                    if (StringContainsOtherKeys(textString))
                    {
                        bLoseOtherGraphicState = true;
                        break;
                    }
                }
            }
            else if (StringContainsGraphicStateKeys(testString))
            {
                bHasGraphicState = true;
            }

            // Text or drawing operators reject the page outright; otherwise the result is whether
            // any graphic-state operator was seen.
            if (bHasText || bLoseOtherGraphicState)
            {
                return true;
            }

            return bHasGraphicState;
        }

        /// <summary>
        /// Holds the current transformation matrix [a b c d e f], starting at identity. After every
        /// change it reclassifies the matrix into a quarter-turn rotation, a mirror, and the
        /// horizontal and vertical size the image is drawn at.
        /// </summary>
        class iTextSharpPageGraphicStateCTM
        {
            float a = 1;
            float b;
            float c;
            float d = 1;
            float e;
            float f;
            iTextSharpPageRotateType rotateType;
            iTextSharpPageFlipType flipType;
            float xScale;
            float yScale;

            public iTextSharpPageRotateType RotateType
            {
                get { return rotateType; }
            }

            public iTextSharpPageFlipType FlipType
            {
                get { return flipType; }
            }

            public float XScale
            {
                get { return xScale; }
            }

            public float YScale
            {
                get { return yScale; }
            }

            /// <summary>
            /// Identity matrix: no rotation, no mirror, both scales 1.
            /// </summary>
            public iTextSharpPageGraphicStateCTM() : this(1, 0, 0, 1, 0, 0) { }

            public iTextSharpPageGraphicStateCTM(float a, float b, float c, float d, float e, float f)
            {
                this.a = a;
                this.b = b;
                this.c = c;
                this.d = d;
                this.e = e;
                this.f = f;
                CalculateCTM();
            }

            /// <summary>
            /// Clamps a component to 1, 0 or -1. Any value of 1 or more becomes 1, any value of -1
            /// or less becomes -1, and values in (-1,1) become 0. For example, 0.5 and -0.01 map
            /// to 0.
            /// </summary>
            private int Normalize(float num)
            {
                if (num >= 1)
                {
                    return 1;
                }
                
                if (num <= -1)
                {
                    return -1;
                }
         
                return 0;
            }

            /// <summary>
            /// Classifies only the signs of a, b, c and d after Normalize. [0 -1 1 0] reads as
            /// ROTATE90, [-1 0 0 -1] as ROTATE180 and [1 0 0 -1] as a vertical mirror. Terms
            /// smaller than 1 in size count as zero, so [0.5 0 0 -0.5] is neither rotated nor
            /// mirrored. The rotation and mirror patterns never overlap, and a turn combined with a
            /// mirror, such as [0 1 1 0], gives ROTATE0 and NONE.
            /// </summary>
            private void CalculateCTM()
            {
                int na = Normalize(a);
                int nb = Normalize(b);
                int nc = Normalize(c);
                int nd = Normalize(d);

                rotateType = iTextSharpPageRotateType.ROTATE0;
                if (na == 0 && nb == 1 && nc == -1 && nd == 0)
                {
                    rotateType = iTextSharpPageRotateType.ROTATE270;
                }
                else if (na == -1 && nb == 0 && nc == 0 && nd == -1)
                {
                    rotateType = iTextSharpPageRotateType.ROTATE180;
                }
                else if (na == 0 && nb == -1 && nc == 1 && nd == 0)
                {
                    rotateType = iTextSharpPageRotateType.ROTATE90;
                }

                flipType = iTextSharpPageFlipType.NONE;
                if (na == 1 && nb == 0 && nc == 0 && nd == -1)
                {
                    flipType = iTextSharpPageFlipType.Vertical;
                }
                else if (na == -1 && nb == 0 && nc == 0 && nd == 1)
                {
                    flipType = iTextSharpPageFlipType.Horizontal;
                }

                // For an unrotated image, scale is the magnitude of a and d. For a 90 or 270
                // degree turn the off-diagonal terms hold the scale. For example, a matrix of [0
                // 600 -800 0 0 0] gives ROTATE270, xScale 600 and yScale 800.
                xScale = Math.Abs(a);
                if (rotateType == iTextSharpPageRotateType.ROTATE90)
                {
                    xScale = Math.Abs(b);
                }
                else if (rotateType == iTextSharpPageRotateType.ROTATE270)
                {
                    xScale = Math.Abs(b);
                }

                yScale = Math.Abs(d);
                if (rotateType == iTextSharpPageRotateType.ROTATE90)
                {
                    yScale = Math.Abs(c);
                }
                else if(rotateType == iTextSharpPageRotateType.ROTATE270)
                {
                    yScale = Math.Abs(c);
                }
            }

            /// <summary>
            /// Concatenates a cm matrix in PDF order, new CTM = given matrix × current CTM, then
            /// reclassifies. Example: current [2 0 0 2 0 0] with [0 1 -1 0 10 20] appended gives [0
            /// 2 -2 0 20 40], which reads as ROTATE270 with both scales 2.
            /// </summary>
            public void Append(float _a, float _b, float _c, float _d, float _e, float _f)
            {
                float na, nb, nc, nd, ne, nf;
                na = _a * this.a + _b * this.c;
                nb = _a * this.b + _b * this.d;
                nc = _c * this.a + _d * this.c;
                nd = _c * this.b + _d * this.d;
                ne = _e * this.a + _f * this.c + this.e;
                nf = _e * this.b + _f * this.d + this.f;
                a = na;
                b = nb;
                c = nc;
                d = nd;
                e = ne;
                f = nf;
                CalculateCTM();
            }
        }

        private enum iTextSharpPageFlipType
        {
            NONE,
            Vertical,
            Horizontal
        }

        /// <summary>
        /// Tokenizes the content stream and concatenates every cm found before the first name token
        /// equal to imgName; with imgName null the whole stream is read. Operands are queued but
        /// commands are not, so at a cm the queue holds the operands that came before it. Save and
        /// restore operators are not interpreted, so a cm inside an earlier q … Q pair is still
        /// concatenated.
        /// </summary>
        private static iTextSharpPageGraphicStateCTM ParseCTM(byte[] contentBytes, PdfName imgName)
        {
            PdfContentParser ps = new PdfContentParser(new PRTokeniser(contentBytes));
            PdfObject obj = null;
            ThreadUnsafeLimitedQueue<PdfObject> lastBeforeKeyWords = new ThreadUnsafeLimitedQueue<PdfObject>(6);

            iTextSharpPageGraphicStateCTM ctm = new iTextSharpPageGraphicStateCTM();
            while ((obj = ps.ReadPRObject()) != null)
            {
                if (obj.Type == PdfContentParser.COMMAND_TYPE)
                {
                    // A cm is applied only when six operands are queued; they are taken in order
                    // as a to f, and any that is not a number counts as 0.
                    if (obj.ToString().Equals("cm") && lastBeforeKeyWords.Count == 6)
                    {
                        float p1 = 0, p2 = 0, p3 = 0, p4 = 0, p5 = 0, p6 = 0;
                        PdfNumber pn = lastBeforeKeyWords.Dequeue() as PdfNumber;
                        if (pn != null)
                        {
                            p1 = pn.FloatValue;
                        }
                        pn = lastBeforeKeyWords.Dequeue() as PdfNumber;
                        if (pn != null)
                        {
                            p2 = pn.FloatValue;
                        }
                        pn = lastBeforeKeyWords.Dequeue() as PdfNumber;
                        if (pn != null)
                        {
                            p3 = pn.FloatValue;
                        }
                        pn = lastBeforeKeyWords.Dequeue() as PdfNumber;
                        if (pn != null)
                        {
                            p4 = pn.FloatValue;
                        }
                        pn = lastBeforeKeyWords.Dequeue() as PdfNumber;
                        if (pn != null)
                        {
                            p5 = pn.FloatValue;
                        }
                        pn = lastBeforeKeyWords.Dequeue() as PdfNumber;
                        if (pn != null)
                        {
                            p6 = pn.FloatValue;
                        }

                        ctm.Append(p1, p2, p3, p4, p5, p6);
                    }
                }
                else
                {
                    // The image is drawn by name, so reaching its name ends the search before
                    // later matrices can apply.
                    if (obj.Type == PdfObject.NAME)
                    {
                        if (imgName != null && imgName.Equals(obj))
                        {
                            break;
                        }
                    }

                    lastBeforeKeyWords.Enqueue(obj);
                }
            }

            return ctm;
        }
        /// <summary>
        /// Operators that paint or prepare something other than the image: path construction, path
        /// painting, clipping, shading and marked content. Each must stand as its own word,
        /// followed by one whitespace character and then a word character.
        /// </summary>
        private static readonly string[] OtherKeys = new string[]
        {
            "\\bm\\s\\b|\\bl\\s\\b|\\bc\\s\\b|\\bv\\s\\b|\\by\\s\\b|\\bh\\s\\b|\\bre\\s\\b",
            "\\bS\\s\\b|\\bs\\s\\b|\\bf\\s\\b|\\bF\\s\\b|\\bf\\\\*\\s\\b|\\bB\\s\\b|\\bB\\\\*\\s\\b|\\bb\\s\\b|\\bb\\\\*\\s\\b|\\bn\\s\\b",
            "\\bW\\s\\b|\\bW\\\\*\\s\\b",
            "\\bsh\\s\\b",
            "\\bMP\\s\\b|\\bDP\\s\\b|\\bBMC\\s\\b|\\bBDC\\s\\b|\\bEMC\\s\\b"            
        };

        /// <summary>
        /// Graphic-state operators for line width, cap, join, miter, dash, rendering intent,
        /// flatness and ExtGState, each matched as a whole word.
        /// </summary>
        private static readonly string[] GraphicStateKeys = new string[]
        {
            "\\bw\\b", "\\bJ\\b", "\\bj\\b", "\\bM\\b", "\\bd\\b", "\\bri\\b", "\\bi\\b", "\\bgs\\b"
        };

        /// <summary>
        /// Text object delimiters used to split the stream.
        /// </summary>
        private static readonly string TextBeginKey = "\\bBT\\b";
        private static readonly string TextEndKey = "\\bET\\b";
        /// <summary>
        /// Text-showing operators; finding one inside a text object counts as text.
        /// </summary>
        private static readonly string[] TextShowKeys = new string[]
        {
            "\\bTj\\b", "\\bTJ\\b", "\\b]TJ\\b"
        };

        /// <summary>
        /// Returns true at the first pattern that matches; the two helpers below work the same way
        /// over their own lists.
        /// </summary>
        private static bool StringContainsTextKey(string testString)
        {
            foreach (string regString in TextShowKeys)
            {
                Match testMatch = Regex.Match(testString, regString);
                if (testMatch.Success)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool StringContainsOtherKeys(string testString)
        {
            foreach (string regString in OtherKeys)
            {
                Match testMatch = Regex.Match(testString, regString);
                if(testMatch.Success)
                {
                    return true;
                }
            }

            return false;
        }

        private static bool StringContainsGraphicStateKeys(string testString)
        {
            foreach (string regString in GraphicStateKeys)
            {
                Match testMatch = Regex.Match(testString, regString);
                if (testMatch.Success)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Decodes an already encoded image, such as DCT data, with BitmapImage. Its pixels are
        /// copied into a new BitmapSource while the memory stream is still open, so the result does
        /// not depend on the disposed stream. DPI is set so the bitmap's size in inches matches the
        /// drawn size in points: 1200 pixels drawn 600 units wide give 72 × 1200 / 600 = 144 DPI. A
        /// scale of 0, as when no content stream was parsed, falls back to 72.
        /// </summary>
        private static BitmapSource CreateBitmapSource(float xScale, float yScale, byte[] fullImageData)
        {
            BitmapSource bmpSource = null;
            using (MemoryStream pageStream = new MemoryStream(fullImageData))
            {
                BitmapImage bmpImage = new BitmapImage();
                bmpImage.BeginInit();
                bmpImage.StreamSource = pageStream;
                bmpImage.EndInit();

                int nWidth = bmpImage.PixelWidth;
                int nHeight = bmpImage.PixelHeight;
                // The stride rounds width × bits up to whole bytes, with no extra row alignment.
                int bitsPerPixel = bmpImage.Format.BitsPerPixel;
                double defaultDPI = 72;
                double dpiX = (xScale == 0 ? defaultDPI : (defaultDPI * nWidth / xScale));
                double dpiY = (yScale == 0 ? defaultDPI : (defaultDPI * nHeight / yScale));

                int stride = (nWidth * bitsPerPixel + 7) / 8;
                byte[] imageDatas = new byte[stride * nHeight];
                bmpImage.CopyPixels(imageDatas, stride, 0);

                bmpSource = BitmapSource.Create(nWidth, nHeight, dpiX, dpiY, bmpImage.Format, bmpImage.Palette, imageDatas, stride);
            }

            return bmpSource;
        }

        /// <summary>
        /// Builds a bitmap from raw decoded samples using a grey palette for indexed depths. Bit
        /// depths other than 1, 2, 4, 8, 16, 24 and 48 throw.
        /// </summary>
        private static BitmapSource CreateBitmapSource(int width, int height, int bpp, float xScale, float yScale, byte[] imgData)
        {
            PixelFormat infoFormat;

            BitmapPalette palette = null;
            
            // bpp here is bits per component times components: 8-bit grey gives Indexed8, 16-bit
            // grey Gray16, 8-bit RGB 24 and 16-bit RGB 48.
            switch (bpp)
            {
                case 1:
                    infoFormat = PixelFormats.Indexed1;
                    palette = BitmapPalettes.BlackAndWhite;
                    break;
                case 2:
                    infoFormat = PixelFormats.Indexed2;
                    palette = BitmapPalettes.Gray4;
                    break;
                case 4:
                    infoFormat = PixelFormats.Indexed4;
                    palette = BitmapPalettes.Gray16;
                    break;
                case 8:
                    infoFormat = PixelFormats.Indexed8;
                    palette = BitmapPalettes.Gray256;
                    break;
                case 16:
                    infoFormat = PixelFormats.Gray16;
                    break;
                case 24:
                    infoFormat = PixelFormats.Rgb24;
                    break;
                case 48:
                    infoFormat = PixelFormats.Rgb48;
                    break;
                default:
                    throw new UnsupportedPdfException("");
            }

            // PDF stores 16-bit samples high byte first, and the 16-bit pixel formats low byte
            // first.
            if (bpp == 16 || bpp == 48)
            {
                // For example, the bytes 0x12 0x34 become 0x34 0x12; an odd trailing byte is left
                // as it is.
                for (int i = 0; i + 1 < imgData.Length; i += 2)
                {
                    byte high = imgData[i];
                    imgData[i] = imgData[i + 1];
                    imgData[i + 1] = high;
                }
            }

            double defaultDPI = 72;
            double dpiX = (xScale == 0 ? defaultDPI : (defaultDPI * width / xScale));
            double dpiY = (yScale == 0 ? defaultDPI : (defaultDPI * height / yScale));
            // PDF sample rows start on byte boundaries, matching this stride: a 10-pixel row at 1
            // bit takes (10 + 7) / 8 = 2 bytes.
            int stride = (width * bpp + 7) / 8;

            BitmapSource bmpSource = BitmapSource.Create(width, height, dpiX, dpiY, infoFormat, palette, imgData, stride);

            return bmpSource;
        }

        /// <summary>
        /// Builds an indexed bitmap whose palette comes from colorData, read as consecutive RGB
        /// triplets. Only 1, 2, 4 and 8 bits per pixel are accepted.
        /// </summary>
        private static BitmapSource CreateBitmapSource(int width, int height, int bpp, float xScale, float yScale, byte[] imgData, byte[] colorData)
        {
            int nColorInfoCount = 0;
            PixelFormat pixelInfoFormat;
            switch (bpp)
            {
                case 1:
                    pixelInfoFormat = PixelFormats.Indexed1;
                    nColorInfoCount = 2;
                    break;
                case 2:
                    pixelInfoFormat = PixelFormats.Indexed2;
                    nColorInfoCount = 4;
                    break;
                case 4:
                    pixelInfoFormat = PixelFormats.Indexed4;
                    nColorInfoCount = 16;
                    break;
                case 8:
                    pixelInfoFormat = PixelFormats.Indexed8;
                    nColorInfoCount = 256;
                    break;
                default:
                    throw new UnsupportedPdfException("Wrong bpp!");
            }

            List<System.Windows.Media.Color> palettes = new List<System.Windows.Media.Color>();
            System.Windows.Media.Color color = new System.Windows.Media.Color();
            for (int i = 0; i < colorData.Length; )
            { 
                color.R = colorData[i++];
                color.G = colorData[i++];
                color.B = colorData[i++];
                palettes.Add(color);
            }

            // Pads the palette up to 2^bpp entries with zeroed colors so every possible index has
            // one: 5 triplets at 4 bits give 5 entries plus 11 padding, 16 in all.
            while (nColorInfoCount > palettes.Count)
            {
                palettes.Add(new System.Windows.Media.Color());
            }

            BitmapPalette bitmapPalette = new BitmapPalette(palettes);
            double defaultDPI = 72;
            double dpiX = (xScale == 0 ? defaultDPI : (defaultDPI * width / xScale));
            double dpiY = (yScale == 0 ? defaultDPI : (defaultDPI * height / yScale));
            int stride = (width * bpp + 7) / 8;
            BitmapSource bmpSource = BitmapSource.Create(width, height, dpiX, dpiY, pixelInfoFormat, bitmapPalette, imgData, stride);

            return bmpSource;
        }

        /// <summary>
        /// Applies the rejection tests in order: content-stream operators, then ExtGState or Font
        /// resources, then AnnotsImporter.HasOtherAnnotations. Only a page that passes all three
        /// has its single image looked up and extracted, with the page's Rotate value passed on. A
        /// null content stream skips the first test and later leaves both scales at 0.
        /// </summary>
        private bool ExtractPDFPageImage(int pageIndex, ref int height, ref string tempPagePath)
        {
            byte[] contentsBytes = pdfReader.GetPageContent(pageIndex);
            if (contentsBytes != null && CheckPDFPageContents(contentsBytes))
            {
                return false;
            }

            PdfDictionary pg = pdfReader.GetPageN(pageIndex);
            if (CheckExtGState(pg) || CheckFont(pg))
            {
                return false;
            }
            
            if(AnnotsImporter.HasOtherAnnotations(pg))
            {
                return false;
            }

            int pageRotate = pdfReader.GetPageRotation(pageIndex);
            PdfName imgName;
            PdfDictionary imgDic = FindImageInPDFDictionary(pg, out imgName);

            return ExtractPDFImage(imgDic, contentsBytes, imgName, pageRotate, ref height, ref tempPagePath);
        }
        /// <summary>
        /// Compare images in dictionary are same.
        /// </summary>
        public static bool ImageEquals(PdfDictionary imgOneDic, PdfDictionary imgTwoDic)
        {
            // Only Filter, Width, Height and BitsPerComponent are compared, never the pixel data,
            // so two different 100 × 50 8-bit Flate images compare equal. The result is false when
            // either dictionary lacks one of the three numbers.
            PdfName filterOne = imgOneDic.GetAsName(PdfName.FILTER);
            PdfNumber widthOne = imgOneDic.GetAsNumber(PdfName.WIDTH);
            PdfNumber heightOne = imgOneDic.GetAsNumber(PdfName.HEIGHT);
            PdfNumber bitsPerComponentOne = imgOneDic.GetAsNumber(PdfName.BITSPERCOMPONENT);
            if(widthOne == null || heightOne == null || bitsPerComponentOne == null)
            {
                return false;
            }

            PdfName filterTwo = imgTwoDic.GetAsName(PdfName.FILTER);
            PdfNumber widthTwo = imgTwoDic.GetAsNumber(PdfName.WIDTH);
            PdfNumber heightTwo = imgTwoDic.GetAsNumber(PdfName.HEIGHT);
            PdfNumber bitsPerComponentTwo = imgTwoDic.GetAsNumber(PdfName.BITSPERCOMPONENT);
            if (widthTwo == null || heightTwo == null || bitsPerComponentTwo == null)
            {
                return false;
            }

            // The first filter has to be Flate, LZW, CCITT fax or DCT; a null filter fails here,
            // so filterOne.Equals is never called on null.
            bool bIsSupportedType = PdfName.FLATEDECODE.Equals(filterOne) || PdfName.LZWDECODE.Equals(filterOne)
                || PdfName.CCITTFAXDECODE.Equals(filterOne) || PdfName.DCTDECODE.Equals(filterOne);
            return bIsSupportedType && (filterOne.Equals(filterTwo) && widthOne.IntValue == widthTwo.IntValue
                && heightOne.IntValue == heightTwo.IntValue && bitsPerComponentOne.IntValue == bitsPerComponentTwo.IntValue);
        }

        /// <summary>
        /// Extracts an image and its mask to separate temp files, merges them byte by byte into the
        /// image, and saves that to a new temp file named in tempPagePath. The mask is tried only
        /// after the image succeeds. Both intermediate files are deleted in the finally block on
        /// success, failure or exception. When false is returned, tempPagePath is left as it was.
        /// </summary>
        public static bool ExtractPDFAnnotationImage(PdfReader pdfReader, int pageIndex, PdfDictionary imgDict,
            PdfName imgName, PdfDictionary maskDict, PdfName maskName, ref string tempPagePath)
        {
            string originalImgPath = string.Empty, originalMaskPath = string.Empty;
            try
            {
                int nHeight = 0;
                byte[] contentsBytes = pdfReader.GetPageContent(pageIndex);
                // Rotation 0 is passed, but the page content is still parsed for a matrix before
                // the given name, so mirroring and scale can still apply.
                bool blImgResult = ExtractPDFImage(imgDict, contentsBytes, imgName, 0, ref nHeight, ref originalImgPath);
                bool blMaskResult = blImgResult && ExtractPDFImage(maskDict, contentsBytes, maskName, 0, ref nHeight, ref originalMaskPath);

                if (blImgResult && blMaskResult)
                {
                    // A bitmap needs its stream open for as long as it is used, so each file is read
                    // into a memory stream that stays with the bitmap and leaves the file free to
                    // be deleted.
                    System.Drawing.Bitmap cgImgSource = new System.Drawing.Bitmap(new MemoryStream(File.ReadAllBytes(originalImgPath)));

                    System.Drawing.Bitmap cgMaskSource = new System.Drawing.Bitmap(new MemoryStream(File.ReadAllBytes(originalMaskPath)));

                    System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, cgImgSource.Width, cgImgSource.Height);
                    // The total uses the absolute stride because a bottom-up bitmap reports a
                    // negative one.
                    System.Drawing.Imaging.BitmapData data = cgImgSource.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadWrite, cgImgSource.PixelFormat);
                    int total = Math.Abs(data.Stride) * cgImgSource.Height;
                    IntPtr dataPtr = data.Scan0;
                    byte[] buffer = new byte[total];
                    System.Runtime.InteropServices.Marshal.Copy(dataPtr, buffer, 0, total);

                    // The mask is locked with the image's rectangle and pixel format, so it is
                    // read in the image's layout and the same byte count is copied.
                    System.Drawing.Imaging.BitmapData maskData = cgMaskSource.LockBits(rect, System.Drawing.Imaging.ImageLockMode.ReadOnly, cgImgSource.PixelFormat);
                    IntPtr maskDataPtr = maskData.Scan0;
                    byte[] maskBuffer = new byte[total];
                    System.Runtime.InteropServices.Marshal.Copy(maskDataPtr, maskBuffer, 0, total);
                    cgMaskSource.UnlockBits(maskData);
                    cgMaskSource.Dispose();

                    // Each byte becomes the bitwise XNOR of image and mask: where a mask bit is 1
                    // the image bit is kept, where it is 0 the image bit is inverted. Example:
                    // image 0xF0 with mask 0xFF stays 0xF0; with mask 0x00 it becomes 0x0F.
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        buffer[i] = (byte)~(buffer[i] ^ maskBuffer[i]);
                    }

                    System.Runtime.InteropServices.Marshal.Copy(buffer, 0, dataPtr, total);
                    cgImgSource.UnlockBits(data);
                    // Path.GetTempFileName creates the file; nothing here deletes it afterwards.
                    tempPagePath = Path.GetTempFileName();
                    cgImgSource.Save(tempPagePath);
                    cgImgSource.Dispose();
                    return true;
                }
            }
            finally
            {
                if (File.Exists(originalImgPath))
                {
                    File.Delete(originalImgPath);
                }

                if (File.Exists(originalMaskPath))
                {
                    File.Delete(originalMaskPath);
                }
            }

            return false;
        }

        /// <summary>
        /// Extracts one annotation image with no page rotation, using the page contents only for
        /// the matrix before imgName; the image height is discarded.
        /// </summary>
        public static bool ExtractPDFAnnotationImage(PdfReader pdfReader, int pageIndex, PdfDictionary annotDict, 
            PdfName imgName, ref string tempPagePath)
        {
            byte[] contentsBytes = pdfReader.GetPageContent(pageIndex);
            int nHeight = 0;
            return ExtractPDFImage(annotDict, contentsBytes, imgName, 0, ref nHeight, ref tempPagePath);
        }

        /// <summary>
        /// Core conversion shared by page and annotation extraction. Flate, LZW and CCITT streams
        /// are decoded to raw samples and rebuilt, while DCT streams go to the WPF decoder as they
        /// are. Any other filter, or a color space Flate cannot map, leaves no encoder and gives
        /// false. On true, tempPagePath names a new temp file that nothing here deletes.
        /// </summary>
        private static bool ExtractPDFImage(PdfDictionary imgDic, byte[] contentsBytes, PdfName imgName, int rotation, ref int height, ref string tempPagePath)
        {
            if (imgDic != null)
            {
                iTextSharpPageRotateType rotateType = iTextSharpPageRotateType.ROTATE0;
                // Any other Rotate value, such as -90 or 450, keeps ROTATE0.
                switch (rotation)
                {
                    case 90:
                        rotateType = iTextSharpPageRotateType.ROTATE90;
                        break;
                    case 180:
                        rotateType = iTextSharpPageRotateType.ROTATE180;
                        break;
                    case 270:
                        rotateType = iTextSharpPageRotateType.ROTATE270;
                        break;
                }

                iTextSharpPageFlipType flipType = iTextSharpPageFlipType.NONE;
                float xScale = 0, yScale = 0;
                if (contentsBytes != null)
                {
                    iTextSharpPageGraphicStateCTM ctm = ParseCTM(contentsBytes, imgName);
                    flipType = ctm.FlipType;
                    xScale = ctm.XScale;
                    yScale = ctm.YScale;

                    // Rotation comes from the page's Rotate value when that is 90, 180 or 270, and
                    // only otherwise from the content matrix; the two are never combined. Mirror
                    // and scale always come from the matrix.
                    if (rotateType == iTextSharpPageRotateType.ROTATE0)
                    {
                        rotateType = ctm.RotateType;
                    }
                }
                
                PdfName filter = imgDic.GetAsName(PdfName.FILTER);
                PdfNumber widthPageNum = imgDic.GetAsNumber(PdfName.WIDTH);
                PdfNumber heightPageNum = imgDic.GetAsNumber(PdfName.HEIGHT);
                PdfNumber bitsPerComponentPageNum = imgDic.GetAsNumber(PdfName.BITSPERCOMPONENT);

                // A missing Width, Height or BitsPerComponent throws UnsupportedPdfException,
                // which ExtractPDFPages catches.
                if (widthPageNum == null || heightPageNum == null || bitsPerComponentPageNum == null)
                {
                    throw new UnsupportedPdfException("");
                }

                // height is written here, before decoding, so it is set even when the method later
                // returns false.
                height = heightPageNum.IntValue;
                int width = widthPageNum.IntValue;
                int bpp = bitsPerComponentPageNum.IntValue;
                bool blackIs1 = false;

                // BlackIs1 is read only when DecodeParms is a single dictionary; otherwise it
                // stays false.
                PdfDictionary decodeParmsDict = imgDic.GetAsDict(PdfName.DECODEPARMS);
                if (decodeParmsDict != null)
                {
                    PdfBoolean blackis1Bool = decodeParmsDict.GetAsBoolean(PdfName.BLACKIS1);
                    if (blackis1Bool != null)
                    {
                        blackIs1 = blackis1Bool.BooleanValue;
                    }
                }

                byte[] streamBytes = null;
                BitmapEncoder imgEncoder = null;
                if (PdfName.FLATEDECODE.Equals(filter) || PdfName.LZWDECODE.Equals(filter) || PdfName.CCITTFAXDECODE.Equals(filter))
                {
                    // The cast needs the dictionary to be a stream object from the reader;
                    // DecodeBytes then applies the stream's filters to the raw bytes.
                    byte[] streamBytesRaw = PdfReader.GetStreamBytesRaw((PRStream)imgDic);
                    streamBytes = PdfReader.DecodeBytes(streamBytesRaw, imgDic);

                    if (streamBytes != null)
                    {
                        bool bDecodeInvert = false;
                        // For one bit per component, a Decode array of [1 0] makes 0 white and 1
                        // black, the reverse of the default.
                        if (bpp == 1)
                        {
                            PdfArray decodeArray = imgDic.GetAsArray(PdfName.DECODE);
                            if (decodeArray != null && decodeArray.GetAsNumber(0).IntValue == 1 && decodeArray.GetAsNumber(1).IntValue == 0)
                            {
                                bDecodeInvert = true;
                            }
                        }

                        // The two inversions are alternatives, so a CCITT image with Decode [1 0]
                        // is flipped once, not twice. XOR with ~0 flips all eight bits: 10110000
                        // becomes 01001111.
                        if (bDecodeInvert)
                        {
                            for (int i = 0, nCount = streamBytes.Length; i < nCount; i++)
                            {
                                streamBytes[i] = (byte)(streamBytes[i] ^ (~0));
                            }
                        }
                        else if (PdfName.CCITTFAXDECODE.Equals(filter) && !blackIs1)
                        {
                            for (int i = 0, nCount = streamBytes.Length; i < nCount; i++)
                            {
                                streamBytes[i] = (byte)(streamBytes[i] ^ (~0));
                            }
                        }

                        // colors starts at 1 because FindColorspace leaves it unchanged for spaces
                        // it does not match.
                        int colors = 1;
                        byte[] palette = null;
                        PdfObject colorspace = imgDic.GetDirectObject(PdfName.COLORSPACE);
                        iTextSharpImageType imgType = FindColorspace(colorspace, bpp, true, ref colors, ref palette);
                        // bpp changes from bits per component to bits per pixel, e.g. 8 × 3 = 24
                        // for RGB.
                        bpp *= colors;

                        BitmapSource bmpSource = null;
                        // A palette from Separation Black or an Indexed space takes the palette
                        // overload; since colors is 1 there, bpp still equals the bits per
                        // component.
                        if (palette != null)
                        {
                            bmpSource = CreateBitmapSource(width, height, bpp, xScale, yScale, streamBytes, palette);
                        }
                        else
                        {
                            bmpSource = CreateBitmapSource(width, height, bpp, xScale, yScale, streamBytes);
                        }

                        if (rotateType != iTextSharpPageRotateType.ROTATE0 || flipType != iTextSharpPageFlipType.NONE)
                        {
                            bmpSource = TransferImage(bmpSource, rotateType, flipType);
                        }

                        // Under Flate the color-space type picks the encoder, and UNKNOWN leaves
                        // imgEncoder null. LZW and CCITT data are always written as TIFF, whatever
                        // the color space.
                        if (PdfName.FLATEDECODE.Equals(filter))
                        {
                            switch (imgType)
                            {
                                case iTextSharpImageType.PNG:
                                    imgEncoder = new PngBitmapEncoder();
                                    imgEncoder.Frames.Add(BitmapFrame.Create(bmpSource));
                                    break;
                                case iTextSharpImageType.TIFF:
                                    TiffBitmapEncoder tifEncoder = new TiffBitmapEncoder();
                                    tifEncoder.Compression = TiffCompressOption.Lzw;
                                    imgEncoder = tifEncoder;
                                    imgEncoder.Frames.Add(BitmapFrame.Create(bmpSource));
                                    break;
                                case iTextSharpImageType.JPEG:
                                    JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
                                    // Even at quality 100 the JPEG re-encoding is lossy.
                                    jpegEncoder.QualityLevel = 100;
                                    imgEncoder = jpegEncoder;
                                    imgEncoder.Frames.Add(BitmapFrame.Create(bmpSource));
                                    break;
                            }
                        }
                        else if(PdfName.LZWDECODE.Equals(filter))
                        {
                            TiffBitmapEncoder tifEncoder = new TiffBitmapEncoder();
                            tifEncoder.Compression = TiffCompressOption.Lzw;
                            imgEncoder = tifEncoder;
                            imgEncoder.Frames.Add(BitmapFrame.Create(bmpSource));
                        }
                        else if(PdfName.CCITTFAXDECODE.Equals(filter))
                        {
                            TiffBitmapEncoder tifEncoder = new TiffBitmapEncoder();
                            tifEncoder.Compression = TiffCompressOption.Ccitt4;
                            imgEncoder = tifEncoder;
                            imgEncoder.Frames.Add(BitmapFrame.Create(bmpSource));
                        }
                    }
                }
                else if (PdfName.DCTDECODE.Equals(filter))
                {
                    PdfObject colorspace = imgDic.GetDirectObject(PdfName.COLORSPACE);
                    if (colorspace == PdfName.DEVICECMYK)
                    {
                        return false;
                    }

                    // DCT data is already a JPEG stream, so WPF decodes the raw bytes directly
                    // without DecodeBytes. This branch ignores the color-space type and the bit
                    // inversions above.
                    streamBytes = PdfReader.GetStreamBytesRaw((PRStream)imgDic);
                    if (streamBytes != null)
                    {
                        BitmapSource bmpSource = CreateBitmapSource(xScale, yScale, streamBytes);
                        if (rotateType != iTextSharpPageRotateType.ROTATE0 || flipType != iTextSharpPageFlipType.NONE)
                        {
                            bmpSource = TransferImage(bmpSource, rotateType, flipType);
                        }

                        JpegBitmapEncoder jpegEncoder = new JpegBitmapEncoder();
                        jpegEncoder.QualityLevel = 100;
                        imgEncoder = jpegEncoder;
                        imgEncoder.Frames.Add(BitmapFrame.Create(bmpSource));
                    }
                }

                if (imgEncoder != null)
                {
                    // GetTempFileName creates an empty file; FileMode.Create then truncates and
                    // fills it.
                    tempPagePath = Path.GetTempFileName();

                    using (FileStream fileStream = File.Open(tempPagePath, FileMode.Create, FileAccess.Write))
                    {
                        imgEncoder.Save(fileStream);
                    }

                    // For CCITT data without BlackIs1, the saved TIFF's PhotometricInterpretation
                    // tag (262) is changed in place from 0, WhiteIsZero, to 1, BlackIsZero. The
                    // file is opened read-write so the in-place writer can update it, and
                    // TrySave's result is not checked.
                    if (!blackIs1 && PdfName.CCITTFAXDECODE.Equals(filter))
                    {
                        // 已压缩/已[反色]
                        using (FileStream fileStream = new FileStream(tempPagePath, FileMode.Open))
                        {
                            TiffBitmapDecoder tifDecoder = new TiffBitmapDecoder(fileStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
                            InPlaceBitmapMetadataWriter imbmWriter = tifDecoder.Frames[0].CreateInPlaceBitmapMetadataWriter();
                            object photometricQuery = imbmWriter.GetQuery("/ifd/{ushort=262}");
                            if (photometricQuery != null && (ushort)photometricQuery == 0)
                            {
                                imbmWriter.SetQuery("/ifd/{ushort=262}", (ushort)1);
                                imbmWriter.TrySave();
                            }
                        }
                    }

                    return true;
                }
            }

            return false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Rebuilds ExtractedPages from scratch; with bImportImages false it stays empty. Each page
        /// is tried on its own, and a page that is rejected or throws is simply absent from the
        /// result.
        /// </summary>
        public void ExtractPDFPages()
        {
            extractedPages.Clear();
            if(options.bImportImages)
            {
                // nFirstPage is clamped to 1..NumberOfPages. nLastPage 0 means the last page;
                // otherwise it is clamped to pageFirst..NumberOfPages. With 10 pages, first 0 and
                // last 20 give pages 1 to 10; first 4 and last 2 give only page 4.
                int pageFirst = Math.Min(pdfReader.NumberOfPages, Math.Max(1, options.nFirstPage));
                int pageLast = options.nLastPage == 0 ? pdfReader.NumberOfPages : Math.Min(pdfReader.NumberOfPages, Math.Max(pageFirst, options.nLastPage));
                for (int i = pageFirst; i <= pageLast; i ++)
                {
                    // 捕捉并过滤掉异常
                    try
                    {
                        int nPageHeight = 0;
                        string tempPagePath = string.Empty;
                        if (ExtractPDFPageImage(i, ref nPageHeight, ref tempPagePath))
                        {
                            iTextSharpPage page = new iTextSharpPage();
                            page.ImageHeight = nPageHeight;
                            page.PagePath = tempPagePath;
                            // Keys are zero-based, while reader page numbers start at 1.
                            extractedPages.Add(i - 1, page);
                        }
                    }
                    catch (System.Exception)
                    { }
                }
            }
        }

        #endregion

        #region IDispose Impl

        /// <summary>
        /// Drops the references to the reader and the options without closing the reader, deleting
        /// the temp files or clearing ExtractedPages.
        /// </summary>
        public void Dispose()
        {
            pdfReader = null;
            options = null;

            GC.SuppressFinalize(this);
        } 

        #endregion
    }
}
