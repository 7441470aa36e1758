/*
 * Defines two serializable exception types, the second deriving from the first, so a handler can
 * catch block failures alone or every reusable-unit failure through the base type.
 */
using System;
using System.Runtime.Serialization;

namespace TorlaRio.FSPro.Word.Elements
{
    [Serializable]
    public class BadReusableUnitException : Exception
    {
        public BadReusableUnitException()
        {
        }

        public BadReusableUnitException(string message) : base(message)
        {
        }

        public BadReusableUnitException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// Called by runtime serialization when an instance is deserialized; the derived class
        /// chains to it.
        /// </summary>
        protected BadReusableUnitException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }

    /// <summary>
    /// Within one try statement, a catch for this type must come before a catch for the base type.
    /// </summary>
    [Serializable]
    public class BadReusableBlockException : BadReusableUnitException
    {
        public BadReusableBlockException()
        {
        }

        public BadReusableBlockException(string message) : base(message)
        {
        }

        public BadReusableBlockException(string message, Exception inner) : base(message, inner)
        {
        }

        protected BadReusableBlockException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}
