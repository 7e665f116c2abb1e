/*
 * Holds a single shared, read-only string value.
 */
namespace AuditRemoting
{
    public class SharedConstant
    {
        /// <summary>
        /// Eight spaces; static readonly, so it is fixed at runtime rather than compiled into
        /// callers.
        /// </summary>
        public static readonly string DUMMY_PASSWORD = "        ";
    }
}
