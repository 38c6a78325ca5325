/*
 * Converts an access code DTO into an entity, passing the current UTC time and reading
 * ExpirationPeriod as seconds, so 300 becomes five minutes.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities;

namespace Sync.Common.ServiceClients.Common.Dtos
{
    public static class AccessCodeExtensions
    {
        public static AccessCode ToEntity(this AccessCodeDto accessCodeDto)
        {
            Guard.NotNull(accessCodeDto, "accessCodeDto");

            return new AccessCode(
                accessCodeDto.Code,
                DateTimeOffset.UtcNow,
                TimeSpan.FromSeconds(accessCodeDto.ExpirationPeriod));
        }
    }
}
