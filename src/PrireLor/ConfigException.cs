/*
 * Exception class with no members of its own; its three constructors pass an optional message and
 * inner exception straight to the base Exception.
 */
namespace PrireLor
{
    using System;

    public class ConfigException : Exception
    {
        public ConfigException()
            : base()
        {
        }

        public ConfigException(string message)
            : base(message)
        {
        }

        public ConfigException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
