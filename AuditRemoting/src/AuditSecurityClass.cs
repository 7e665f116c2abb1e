/// handle events in security_log.dat and security_sys.dat
namespace AuditRemoting
{
    /// Represents an Obnevio security event returned from the io classes
    public abstract class AuditSecurityClass
    {
        /// a byte array that represents the main event object that's being formatted
        protected byte[] m_bytes;

        /// to be implemented in child classes
        protected abstract void GetPropsFromBytes(byte[] bytes, int offset);

        /// Retrieve internal byte array
        public byte[] Bytes
        {
            get { return m_bytes; }
        }

        protected AuditSecurityClass() { }

        /// <summary>
        /// Little-endian: bytes 01 02 00 00 give 0x0201 = 513. Four bytes from offset must be in
        /// range.
        /// </summary>
        internal int UnmarshalInt(byte[] bytes, int offset)
        {
            int data = 0;
            data += bytes[offset++];
            data += bytes[offset++] << 8;
            data += bytes[offset++] << 16;
            data += bytes[offset++] << 24;
            return data;
        }

        /// Marshals an int into it's byte description
        internal void MarshalInt(byte[] bytes, int value, int offset) 
        {
            // Writes the low byte first, the reverse of UnmarshalInt.
            bytes[offset++] = (byte) (value);
            bytes[offset++] = (byte) (value >> 8);
            bytes[offset++] = (byte) (value >> 16);
            bytes[offset++] = (byte) (value >> 24);
        }

        /// <summary>
        /// Calls an abstract method from the base constructor, so a derived class's fields and
        /// constructor body have not yet run when it is called.
        /// </summary>
        public AuditSecurityClass(byte[] bytes, int offset)
        {
            GetPropsFromBytes(bytes, offset);
        }
    }
}
