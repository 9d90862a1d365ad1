/*
 * Defines an exception for file-reading failures, with the same set of constructors as the drawing
 * exception, including the message-plus-code form.
 */
using System;

namespace BrariRel.Contents
{
    /// <summary>
    /// ファイルの読込に関する例外
    /// </summary>
    [Serializable]
    public class TBCReadException : Exception
    {
        public TBCReadException()
        {
        }
        public TBCReadException(string message) : base(message)
        {
        }
        public TBCReadException(string message, int code) : base(message)
        {
            this.HResult = code;
        }
        public TBCReadException(string message, Exception inner) : base(message, inner)
        {
        }
        /// <summary>
        /// Rebuilds the exception from serialized data through the base constructor, which restores
        /// the message, the inner exception and the HResult.
        /// </summary>
        protected TBCReadException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
