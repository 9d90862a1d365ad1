/*
 * Defines an exception for drawing failures. It can be built empty, with a message, with a message
 * and a numeric code, or around an inner exception.
 */
using System;

namespace BrariRel.Contents
{
    /// <summary>
    /// 描画に関する例外
    /// </summary>
    [Serializable]
    public class TBCDrawException : Exception
    {
        public TBCDrawException()
        {
        }
        public TBCDrawException(string message) : base(message)
        {
        }
        public TBCDrawException(string message, int code) : base(message)
        {
            // The code is kept in the inherited HResult property, so handlers read it back from
            // there rather than from a separate field.
            this.HResult = code;
        }
        public TBCDrawException(string message, Exception inner) : base(message, inner)
        {
        }
        protected TBCDrawException(
          System.Runtime.Serialization.SerializationInfo info,
          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
    }
}
