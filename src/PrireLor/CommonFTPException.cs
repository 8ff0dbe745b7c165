/*
 * Exception class with no members of its own; its three constructors pass an optional message and
 * inner exception straight to the base Exception.
 */
using System;

namespace PrireLor
{
    public class CommonFTPException : Exception
    {
        public CommonFTPException()
            : base()
        {
        }

        public CommonFTPException(string message)
            : base(message)
        {
        }

        public CommonFTPException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
