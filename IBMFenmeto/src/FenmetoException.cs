/*
 * Exception type the library throws for its errors; the exception-only constructor copies the
 * wrapped exception's message and keeps it as the inner exception.
 */
using System;

namespace IBM.Fenmeto
{
    public class FenmetoException : System.ApplicationException
    {
        public FenmetoException(String message) : base(message) { }

        public FenmetoException() : base() { }

        public FenmetoException(String message, Exception innerException) : base( message, innerException) { }

        public FenmetoException(Exception ex) : base(ex.Message, ex) { }
    }
}
