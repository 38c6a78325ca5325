/*
 * Holds a code together with the moment it was obtained and how long it stays valid; all three are
 * fixed at construction and read-only afterwards.
 */
using Sync.Common.Contracts;
using System;

namespace Sync.Common.Entities
{
    public class AccessCode
    {
        public AccessCode(string code, DateTimeOffset obtainedAt, TimeSpan expirationPeriod)
        {
            Guard.NotNullOrEmpty(code, "code");
            Code = code;
            ObtainedAt = obtainedAt;
            ExpirationPeriod = expirationPeriod;
        }

        public string Code { get; private set; }
        public DateTimeOffset ObtainedAt { get; private set; }
        public TimeSpan ExpirationPeriod { get; private set; }
    }
}
