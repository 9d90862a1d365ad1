/*
 * Exception type for package read failures. ReadPack uses it to wrap whatever went wrong while
 * opening or extracting an archive. It offers the standard constructor set, including the
 * serialization constructor that the Serializable attribute calls for.
 */
using System;

namespace BrariRel.Decode
{
    /// <summary>
    /// パッケージファイルの読込に関する例外
    /// </summary>
    [Serializable]
    public class TBOReadException : Exception
    {
        public TBOReadException()
        {
        }
        public TBOReadException(string message) : base(message)
        {
        }
        /// <summary>
        /// Keeps the underlying exception as InnerException, so the first cause of a package error
        /// is not lost.
        /// </summary>
        public TBOReadException(string message, Exception inner) : base(message, inner)
        {
        }
        /// <summary>
        /// Called by the runtime when a serialized instance is rebuilt.
        /// </summary>
        protected TBOReadException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
