/*
 * Checks that TrusteeInfo reads its domain, name and two boolean flags from a Trustee XML element,
 * and that a missing isUser attribute fails with FormatException rather than a default.
 */
using System;
using System.IO;
using System.Xml.XPath;
using AuditRemoting;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// A trustee read from its XML element.
    /// </summary>
    public class TrusteeInfoTests
    {
        private static XPathNavigator Element(string xml)
        {
            // Parses the string and returns the root element when it is named Trustee; any other
            // root yields null.
            return new XPathDocument(new StringReader(xml)).CreateNavigator().SelectSingleNode("/Trustee");
        }

        [Fact]
        public void ReadsAllFourFields()
        {
            TrusteeInfo ti = new TrusteeInfo(Element("<Trustee DomainName=\"CORP\" TrusteeName=\"alice\" isUser=\"true\" isDisabled=\"false\"/>"));
            Assert.Equal("CORP", ti.Domain);
            Assert.Equal("alice", ti.TrusteeName);
            Assert.True(ti.isUser);
            Assert.False(ti.isDisabled);
        }

        [Fact]
        public void MissingIsUserThrows()
        {
            // Built outside the delegate so that only the TrusteeInfo constructor runs inside
            // Assert.Throws.
            XPathNavigator nav = Element("<Trustee DomainName=\"CORP\" TrusteeName=\"alice\" isDisabled=\"false\"/>");
            Assert.Throws<FormatException>(delegate { new TrusteeInfo(nav); });
        }
    }
}
