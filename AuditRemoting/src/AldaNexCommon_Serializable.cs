/*
 * Declares two serializable types: an exception whose message names the repository and repeats the
 * inner cause's message, and a holder for a data source path.
 */
using System;

namespace AuditRemoting
{
    [Serializable]
    public class ObnevioException : Exception 
    {
        /// <summary>
        /// A null cause throws NullReferenceException here, because cause.Message is read while
        /// building the message.
        /// </summary>
        public ObnevioException(string repository, string server, Exception cause)
            : base(String.Format("An error occurred in repository {0}: {1}", repository, cause.Message), cause)
        {

        }
        /// <summary>
        /// Rebuilds the exception from serialized data when it is deserialized.
        /// </summary>
        public ObnevioException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
    }

    [Serializable]
    public class DataSource
    {
        public string Path;

        public DataSource(string path)
        {
            Path = path;
        }
    }

}
