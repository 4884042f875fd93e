/*
 * Supplies an exception type derived from ApplicationException, so callers can catch autofocus
 * failures separately from other errors.
 */
using System;

namespace RENDARIO.Applications.AIA.AutoFocus
{
    /// <summary>
    /// Exception class for AutoFocus exceptions
    /// </summary>
    public class AutoFocusException : ApplicationException
    {
        public AutoFocusException() : base() { }
        public AutoFocusException(string message) : base(message) { }
        /// <summary>
        /// Keeps the underlying cause available through InnerException when wrapping another
        /// exception.
        /// </summary>
        public AutoFocusException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
