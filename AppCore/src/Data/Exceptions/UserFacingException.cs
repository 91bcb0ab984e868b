/*
 * An exception whose message ExceptionMessagePayload shows to the user unchanged.
 */
using System;

namespace AppCore.Data.Exceptions
{
    public class UserFacingException : Exception
    {
        public UserFacingException(string message) : base(message)
        {
        }
    }
}
