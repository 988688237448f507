/*
 * Thrown by IPPRequest.Create when an attribute parameter arrives before any delimiter parameter
 * has opened an attribute group.
 */
using System;

namespace iPrint.Common.Net.Ipp
{
    public class DelimiterNotFoundException : Exception
    {
        public DelimiterNotFoundException()
        {

        }

        public DelimiterNotFoundException(string message)
            :base(message)
        {

        }

        public DelimiterNotFoundException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
