/*
 * Converts the lock's strictness flag between the JSON shape and the FileLock entity. Both
 * directions check their input for null with Guard before copying IsStrict. A missing is_strict
 * deserializes as false.
 */
using Newtonsoft.Json;
using Sync.Common.Contracts;
using Sync.Common.Entities.Files;

namespace Sync.Common.ServiceClients.Common.Dtos.Files
{
    public class FileLockDto
    {
        [JsonProperty("is_strict")]
        public bool IsStrict { get; set; }
    }

    public static class FileLockExtensions
    {
        public static FileLock ToEntity(this FileLockDto dto)
        {
            Guard.NotNull(dto, "dto");

            return new FileLock(dto.IsStrict);
        }

        public static FileLockDto ToDto(this FileLock entity)
        {
            Guard.NotNull(entity, "entity");

            return new FileLockDto
            {
                IsStrict = entity.IsStrict
            };
        }
    }
}
