/*
 * Exception type with only a parameterless constructor and no extra data.
 */
using System;

namespace Sync.Desktop.Core.Application.Entities
{
    public class ClientInfoNotLoadedException : Exception
    {
        public ClientInfoNotLoadedException()
        {
        }
    }
}
