/*
 * Follows the InnerException chain recursively and returns the message of the deepest exception.
 */
using System;

namespace RaldeNor.Extensions
{
    public static class ExceptionExtensions
    {
        public static string InnerMostMessage( this Exception e ) =>
            e.InnerException != null ? e.InnerException.InnerMostMessage() : e.Message;
    }
}
