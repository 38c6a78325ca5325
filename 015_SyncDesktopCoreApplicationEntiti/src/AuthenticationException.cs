/*
 * Exception carrying a LoginError reason, set once by the constructor and readable afterwards.
 */
using System;

namespace Sync.Desktop.Core.Application.Entities
{
    public class AuthenticationException : Exception
    {
        public AuthenticationException(LoginError reason)
        {
            Reason = reason;
        }

        public LoginError Reason { get; private set; }
    }
}
