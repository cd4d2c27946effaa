/*
 * Wraps an exception and an optional description as event data, and gives back the exception's
 * message, or an empty string, when no description was given.
 */
using System;

namespace Privifen.V7000.ERTD
{
    public class ExceptionEventArgs : EventArgs
    {
        private readonly Exception exception;
        private readonly string description;

        public Exception Exception
        {
            get { return this.exception; }
        }

        public string Description
        {
            // Only a null description triggers the fallback; an explicit empty string is returned
            // as given.
            get { return this.description ?? (this.exception == null ? string.Empty : this.exception.Message); }
        }

        public ExceptionEventArgs(Exception ex, string description)
        {
            this.exception = ex;
            this.description = description;
        }

        public ExceptionEventArgs(Exception ex)
        {
            this.exception = ex;
            this.description = null;
        }
    }
}
