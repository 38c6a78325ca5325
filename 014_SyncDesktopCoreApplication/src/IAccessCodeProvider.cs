/*
 * Produces an AccessCode for a given token lifetime and for whether the token may be renewed.
 */
using System;
using Sync.Common.Entities;

namespace Sync.Desktop.Core.Application
{
    public interface IAccessCodeProvider
    {
        AccessCode GetAccessCode(TimeSpan tokenExpiration, bool isTokenRenewable);
    }
}
