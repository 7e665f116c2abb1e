/*
 * Converts a raw Windows security descriptor into a compact byte format in which the owner and
 * each ACE's SID are replaced by names, and reads that format back into objects. Encode parses the
 * raw bytes with RawSecurityDescriptor, asks the translator for the owner name, and wraps the SACL
 * and DACL in AuditAcl objects, which serialize each CommonAce as an AuditAce.
 * AuditSecurityDescriptor then lays out a 20-byte header, the owner name, the SACL and the DACL in
 * that order. The byte-array constructors go the other way, with AuditAcl stepping from ACE to ACE
 * by each ACE's leading size field.
 */
using System;

using System.Collections.Generic;

using System.Text;

using System.Security.AccessControl;



/*

Format of an AuditSecurityDescriptor:



Offset Length  Content

------ ------  -------

0      1       unused (1 byte)

1      1       resource manager control (1 byte)

2      2       control (2 bytes little endian)

4      4       offsetName (4 bytes)

8      4       offsetSacl (4 bytes)

12     4       offsetDacl (4 bytes)

16     4       type (4 bytes)

20     (var)   name

20 + A (var)   SACL = acl (see format below)

20 + B (var)   DACL = acl (see format below)



---- Format of an AuditSecurityDescriptor Acl structure -----

Offset Length  Content

------ ------  -------

0      4       count (4 bytes)

4      (var)   ace



--- Format of an ace ---

Offset Length  Content

------ ------  -------

0      4       size (4 bytes, includes this header)

4      1       type (1 byte)

5      1       flags (1 byte)

6      4       access mask (4 bytes)

10     (var)   account-name



*/



namespace AuditRemoting {

    public class AuditSecurityDescriptor : AuditSecurityClass {



        private int m_type;

        public int Type { get { return m_type; } }



        private string m_name;

        public string Name { get { return m_name; } }



        private byte m_rmControl;

        public byte ResourceManagerControl { get { return m_rmControl; } }



        private ControlFlags m_flags;

        public ControlFlags ControlFlags { get { return m_flags; } }



        private AuditAcl m_dAcl;

        public AuditAcl DiscretionaryAcl { get { return m_dAcl; } }



        private AuditAcl m_sAcl;

        public AuditAcl SystemAcl { get { return m_sAcl; } }



        public AuditSecurityDescriptor(byte[] bytes, int offset) : base(bytes, offset) { }



        /// <summary>
        /// Encoding constructor: the DACL comes before the SACL here, the reverse of their order in
        /// the bytes. The bytes are built at once from the fields, so name must not be null.
        /// </summary>
        internal AuditSecurityDescriptor(int type, string name, byte rmControl, ControlFlags flags, AuditAcl dAcl, AuditAcl sAcl) {

            m_type = type;

            m_name = name;

            m_rmControl = rmControl;

            m_flags = flags;

            m_dAcl = dAcl;

            m_sAcl = sAcl;

            GetBytesFromProps();

        }



        protected override void GetPropsFromBytes(byte[] bytes, int offset) {

            /** convert related bytes **/

            m_rmControl = bytes[offset + 1];



            // Control is read little endian from bytes 2 and 3: bytes 0x14 and 0x80 give flags
            // 0x8014.
            m_flags = (ControlFlags)(bytes[offset + 2] + (bytes[offset + 3] << 8));



            //convert offset bytes into offsets

            int cbNameOffset = UnmarshalInt(bytes, offset + 4);

            int cbSAclOffset = UnmarshalInt(bytes, offset + 8);

            int cbDAclOffset = UnmarshalInt(bytes, offset + 12);



            // The name has no length field, so its length is the distance to the next section: the
            // SACL offset, else the DACL offset, else the buffer end. The offsets are used as
            // indices into the whole array. Example: name "ab" gives a name offset of 20 and a
            // SACL offset of 22, so the length is 2. GetBytesFromProps always stores a SACL offset
            // of at least 20, so its output takes the first branch.
            int nameLength =

                cbSAclOffset != 0 ? cbSAclOffset - cbNameOffset :

                cbDAclOffset  != 0 ? cbDAclOffset - cbNameOffset : 

                bytes.Length - cbNameOffset; //cheap, but it works



            // get type

            m_type = UnmarshalInt(bytes, offset + 16);



            // get name

            m_name = System.Text.Encoding.UTF8.GetString(bytes, cbNameOffset, nameLength);



            //convert bytes to sAcl;

            m_sAcl = (m_flags & ControlFlags.SystemAclPresent) != 0 && cbSAclOffset < cbDAclOffset ? new AuditAcl(bytes, cbSAclOffset) : null;



            // The ACLs are read only when their present flags are set and their sections hold
            // bytes; otherwise they stay null, as a present but null ACL is written with no bytes.
            m_dAcl = (m_flags & ControlFlags.DiscretionaryAclPresent) != 0 && cbDAclOffset < bytes.Length ? new AuditAcl(bytes, cbDAclOffset) : null;

        }



        /// <summary>
        /// Writes the header, then the name, SACL and DACL back to back; an absent ACL takes no
        /// bytes, so its offset equals the next section's. Example: name "ab", no SACL and an empty
        /// 4-byte DACL give 26 bytes, with the name at 20 and both ACL offsets at 22. The reader
        /// then finds the SACL offset is not below the DACL offset and leaves the SACL null.
        /// </summary>
        private void GetBytesFromProps() {

            byte[] bName = System.Text.Encoding.UTF8.GetBytes(m_name.ToCharArray());



            int cbPrefix = 20, cbName = bName.Length;



            int cbDAcl = m_dAcl != null ? m_dAcl.Bytes.Length : 0;

            int cbSAcl = m_sAcl != null ? m_sAcl.Bytes.Length : 0;



            m_bytes = new byte[cbPrefix + cbName + cbSAcl + cbDAcl];



            m_bytes[1] = m_rmControl;



            // Low byte of the control flags, followed by the high byte, to match the little-endian
            // read.
            m_bytes[2] = (byte)m_flags;

            m_bytes[3] = (byte)((int)m_flags >> 8 & 0xFF);



            int nameOffset = cbPrefix;

            int sAclOffset = nameOffset + cbName;

            int dAclOffset = sAclOffset + cbSAcl;



            // MarshalInt takes the value before the position, so these write the three section
            // offsets and the type at header positions 4, 8, 12 and 16.
            MarshalInt(m_bytes, nameOffset, 4);

            MarshalInt(m_bytes, sAclOffset, 8);

            MarshalInt(m_bytes, dAclOffset, 12);

            MarshalInt(m_bytes, m_type, 16);

            bName.CopyTo(m_bytes, nameOffset);



            if (m_sAcl != null) {

                m_sAcl.Bytes.CopyTo(m_bytes, sAclOffset);

            }



            if (m_dAcl != null) {

                m_dAcl.Bytes.CopyTo(m_bytes, dAclOffset);

            }

        }

    }



    /// <summary>
    /// Serialized ACL: a 4-byte ACE count followed by the ACEs end to end.
    /// </summary>
    public class AuditAcl : AuditSecurityClass {

        private AuditAce[] m_aces;

        public AuditAce[] Aces { get { return m_aces; } }



        private int m_cbPrefix = 4;



        public AuditAcl(byte[] bytes, int offset) : base(bytes, offset) { }



        /// <summary>
        /// Makes two passes: the first builds every AuditAce and adds up their lengths to size the
        /// buffer, the second copies them in after the count. Each entry must be a CommonAce, or
        /// the foreach cast throws InvalidCastException. Example: ACEs of 18 and 20 bytes give a
        /// 42-byte buffer with count 2 at 0 and the ACEs at 4 and 22.
        /// </summary>
        internal AuditAcl(RawAcl acl, SidToNameTranslator translator) {

            List<AuditAce> aces = new List<AuditAce>(acl.Count);



            int length = 0;

            foreach (CommonAce sAce in acl) {

                AuditAce ace = new AuditAce(sAce, translator);

                length += ace.Bytes.Length;

                aces.Add(ace);

            }



            m_bytes = new byte[m_cbPrefix + length];

            MarshalInt(m_bytes, aces.Count, 0);



            int offset = m_cbPrefix;

            foreach (AuditAce ace in aces) {

                ace.Bytes.CopyTo(m_bytes, offset);

                offset += ace.Bytes.Length;

            }

        }



        /// <summary>
        /// Advances by each ACE's own size field, which includes its 10-byte header, to reach the
        /// next one; a count of 0 yields an empty array.
        /// </summary>
        protected override void GetPropsFromBytes(byte[] bytes, int offset) {

            int count = UnmarshalInt(bytes, offset);

            List<AuditAce> aces = new List<AuditAce>(count);



            int nextOffset = offset + m_cbPrefix;

            for (int i=0; i<count; i++) {

                aces.Add(new AuditAce(bytes, nextOffset));

                nextOffset += UnmarshalInt(bytes, nextOffset);

            }



            m_aces = aces.ToArray();

        }

    }



    /// <summary>
    /// One ACE with its SID replaced by a name: 4-byte total size, type byte, flags byte, 4-byte
    /// access mask, then the UTF-8 name.
    /// </summary>
    public class AuditAce : AuditSecurityClass {

        private const int m_cbPrefix = 10;



        private string m_name;

        public string Name { get { return m_name; } }



        private AceType m_type;

        public AceType AceType { get { return m_type; } }



        private AceFlags m_flags;

        public AceFlags AceFlags { get { return m_flags; } }



        private int m_mask;

        public int AccessMask { get { return m_mask; } }



        public AuditAce(byte[] bytes, int offset) : base(bytes, offset) { }



        internal AuditAce(CommonAce ace, SidToNameTranslator translator) {

            // The name comes from the translator; a SID that it cannot translate keeps its string
            // form.
            m_name = translator(ace.SecurityIdentifier) ?? ace.SecurityIdentifier.Value;

            m_type = ace.AceType;

            m_flags = ace.AceFlags;

            m_mask = ace.AccessMask;

            GetBytesFromProps();

        }



        /// <summary>
        /// The size field holds the whole length, header included, so name "ab" gives 12 bytes with
        /// 12 stored at position 0. Type and flags are each cut to one byte.
        /// </summary>
        private void GetBytesFromProps() {

            byte[] bName = System.Text.Encoding.UTF8.GetBytes(m_name.ToCharArray());



            int cbPrefix = AuditAce.m_cbPrefix, cbName = bName.Length;



            m_bytes = new byte[cbPrefix + cbName];



            MarshalInt(m_bytes, m_bytes.Length, 0);

            m_bytes[4] = (byte)m_type;

            m_bytes[5] = (byte)m_flags;

            MarshalInt(m_bytes, m_mask, 6);



            bName.CopyTo(m_bytes, AuditAce.m_cbPrefix);

        }



        /// <summary>
        /// The name length is the stored size minus the 10-byte header, the inverse of
        /// GetBytesFromProps.
        /// </summary>
        protected override void GetPropsFromBytes(byte[] bytes, int offset) {

            int fullLength = UnmarshalInt(bytes, offset);

            int nameLength = fullLength - AuditAce.m_cbPrefix;



            m_name = System.Text.Encoding.UTF8.GetString(bytes, offset + AuditAce.m_cbPrefix, nameLength);

            m_type = (AceType)bytes[offset + 4];

            m_flags = (AceFlags)bytes[offset + 5];

            m_mask = UnmarshalInt(bytes, offset + 6);

        }



    }



    #region helpers



    /// <summary>
    /// A null result counts as untranslated: Encode then returns the raw bytes, and AuditAce falls
    /// back to the SID string.
    /// </summary>
    public delegate string SidToNameTranslator(System.Security.Principal.SecurityIdentifier sid);



    public class AuditSecurityDescriptorEncoder {

        private SidToNameTranslator m_translator;



        public AuditSecurityDescriptorEncoder(SidToNameTranslator translator) {

            m_translator = translator;

        }



        /// <summary>
        /// Returns the encoded form only when the owner translates to a name; otherwise it returns
        /// the input array itself, so the result may be in either format. The control flags are
        /// copied unchanged, and their present bits decide whether GetPropsFromBytes reads each
        /// ACL.
        /// </summary>
        public byte[] Encode(byte[] rawSdBytes, int type) {

            RawSecurityDescriptor sd = new RawSecurityDescriptor(rawSdBytes, 0);



            string ownerName = m_translator(sd.Owner);



            if (ownerName != null) {

                ControlFlags flags = sd.ControlFlags;

                byte rm = sd.ResourceManagerControl;

                AuditAcl sAcl = sd.SystemAcl != null ? new AuditAcl(sd.SystemAcl, m_translator) : null;

                AuditAcl dAcl = sd.DiscretionaryAcl != null ? new AuditAcl(sd.DiscretionaryAcl, m_translator) : null;



                return new AuditSecurityDescriptor(type, ownerName, rm, flags, dAcl, sAcl).Bytes;

            } else {

                return rawSdBytes;

            }

        }

    }

    #endregion

}
