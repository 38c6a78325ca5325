/*
 * Parameterless exception with no message, reason or extra data of its own.
 */
using System;

namespace Sync.Desktop.Core.Application.Entities
{
    public class CurrentUserInfoNotLoadedException : Exception
    {
        public CurrentUserInfoNotLoadedException()
        {
        }
    }
}
