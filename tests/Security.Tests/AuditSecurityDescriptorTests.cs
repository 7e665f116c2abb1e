/*
 * Tests that build a descriptor from SDDL, turn it into binary form with RawSecurityDescriptor,
 * pass it through AuditSecurityDescriptorEncoder with a resolver that knows two SIDs, and parse
 * the result with AuditSecurityDescriptor from offset 0. They check that the owner and ACE SIDs
 * read back as account names when the resolver knows them and as SID strings when it does not.
 * They also check that an unnamed owner makes Encode return the very array it was given, and that
 * absent ACLs and present-but-null ACLs both read back as null.
 */
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using AuditRemoting;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The compact security descriptor, encoded from the binary form and read back.
    /// </summary>
    public class AuditSecurityDescriptorTests
    {
        /// <summary>
        /// Alice is the one domain-style SID the resolver maps to a name; S-1-1-0 is the well-known
        /// world SID.
        /// </summary>
        private const string Alice = "S-1-5-21-1-2-3-1001";
        private const string Everyone = "S-1-1-0";

        private static byte[] Binary(string sddl)
        {
            return Binary(new RawSecurityDescriptor(sddl));
        }

        private static byte[] Binary(RawSecurityDescriptor sd)
        {
            // GetBinaryForm writes the whole descriptor from the given offset, so the buffer is
            // sized exactly to BinaryLength.
            byte[] bytes = new byte[sd.BinaryLength];
            sd.GetBinaryForm(bytes, 0);
            return bytes;
        }

        private static AuditSecurityDescriptorEncoder Encoder()
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            names.Add(Alice, @"CORP\alice");
            names.Add(Everyone, "Everyone");
            // Any SID not in the map resolves to null, which is how the tests reach the unnamed
            // owner and unnamed ACE cases.
            return new AuditSecurityDescriptorEncoder(delegate(SecurityIdentifier sid)
            {
                string name;
                return names.TryGetValue(sid.Value, out name) ? name : null;
            });
        }

        private static void AssertAce(AuditAce ace, AceType type, AceFlags flags, int mask, string name)
        {
            Assert.Equal(type, ace.AceType);
            Assert.Equal(flags, ace.AceFlags);
            Assert.Equal(mask, ace.AccessMask);
            Assert.Equal(name, ace.Name);
        }

        [Fact]
        public void EncodedDescriptorReadsBackWithAccountNames()
        {
            // SDDL tokens: A is allow, D is deny with CI for container inherit, and AU is an audit
            // ACE with SA for successful access; the 7 passed to Encode is expected back as Type.
            string sddl = "O:" + Alice + "G:BAD:(A;;0x1f01ff;;;" + Alice + ")(D;CI;0x1200a9;;;" + Everyone + ")S:(AU;SA;0x10000;;;" + Everyone + ")";
            byte[] encoded = Encoder().Encode(Binary(sddl), 7);

            AuditSecurityDescriptor asd = new AuditSecurityDescriptor(encoded, 0);
            Assert.Equal(@"CORP\alice", asd.Name);
            Assert.Equal(7, asd.Type);
            // The control flags must match those of a fresh descriptor parsed from the same SDDL,
            // so encoding leaves them as they are.
            Assert.Equal(new RawSecurityDescriptor(sddl).ControlFlags, asd.ControlFlags);

            // The ACEs must come back in their SDDL order, the allow ACE first and the deny ACE
            // second.
            Assert.Equal(2, asd.DiscretionaryAcl.Aces.Length);
            AssertAce(asd.DiscretionaryAcl.Aces[0], AceType.AccessAllowed, AceFlags.None, 0x1f01ff, @"CORP\alice");
            AssertAce(asd.DiscretionaryAcl.Aces[1], AceType.AccessDenied, AceFlags.ContainerInherit, 0x1200a9, "Everyone");
            Assert.Single(asd.SystemAcl.Aces);
            AssertAce(asd.SystemAcl.Aces[0], AceType.SystemAudit, AceFlags.SuccessfulAccess, 0x10000, "Everyone");
        }

        [Fact]
        public void OwnerWithoutANameKeepsTheRawBytes()
        {
            byte[] raw = Binary("O:S-1-5-21-9-9-9-500G:BAD:(A;;0x1f01ff;;;" + Alice + ")");
            // Assert.Same demands the identical array instance, not an equal copy, when the owner
            // SID has no name.
            Assert.Same(raw, Encoder().Encode(raw, 7));
        }

        [Fact]
        public void DescriptorWithoutSaclReadsBackWithoutSystemAcl()
        {
            // There is no S: part, so there is no SACL, and SystemAcl must be null rather than an
            // empty ACL.
            byte[] encoded = Encoder().Encode(Binary("O:" + Alice + "G:BAD:(A;;0x1f01ff;;;" + Everyone + ")"), 1);

            AuditSecurityDescriptor asd = new AuditSecurityDescriptor(encoded, 0);
            Assert.Null(asd.SystemAcl);
            Assert.Equal(@"CORP\alice", asd.Name);
            Assert.Single(asd.DiscretionaryAcl.Aces);
        }

        [Fact]
        public void AceWhoseSidHasNoNameKeepsTheSid()
        {
            // An ACE whose SID has no name keeps the SID string in its Name.
            string unknown = "S-1-5-21-9-9-9-500";
            byte[] encoded = Encoder().Encode(Binary("O:" + Alice + "G:BAD:(A;;0x1f01ff;;;" + unknown + ")"), 1);

            AuditSecurityDescriptor asd = new AuditSecurityDescriptor(encoded, 0);
            AssertAce(asd.DiscretionaryAcl.Aces[0], AceType.AccessAllowed, AceFlags.None, 0x1f01ff, unknown);
        }

        [Fact]
        public void PresentNullAclsReadBackAsNull()
        {
            RawSecurityDescriptor sd = new RawSecurityDescriptor("O:" + Alice + "G:BAD:(A;;0x1f01ff;;;" + Everyone + ")");
            // Both ACL-present bits are set while null ACLs are passed, which makes NULL ACLs as
            // opposed to absent ones; ControlFlags is expected back bit for bit, SelfRelative
            // included.
            ControlFlags flags = ControlFlags.DiscretionaryAclPresent | ControlFlags.SystemAclPresent | ControlFlags.SelfRelative;

            AuditSecurityDescriptor asd = new AuditSecurityDescriptor(Encoder().Encode(Binary(new RawSecurityDescriptor(flags, sd.Owner, sd.Group, null, null)), 1), 0);
            Assert.Equal(flags, asd.ControlFlags);
            Assert.Null(asd.DiscretionaryAcl);
            Assert.Null(asd.SystemAcl);

            // Here only the SACL is a present NULL ACL; it still reads back as null while the DACL
            // keeps its single ACE.
            asd = new AuditSecurityDescriptor(Encoder().Encode(Binary(new RawSecurityDescriptor(flags, sd.Owner, sd.Group, null, sd.DiscretionaryAcl)), 1), 0);
            Assert.Null(asd.SystemAcl);
            Assert.Single(asd.DiscretionaryAcl.Aces);
        }
    }
}
