/*
 * Maps sort direction between the DTO and entity enums in both directions, covering Ascending and
 * Descending only.
 */
using System;
using Sync.Common.Entities;

namespace Sync.Common.ServiceClients.Common.Dtos
{
    public static class SortDirectionExtensions
    {
        public static SortDirection ToEntity(this SortDirectionDto sortDirection)
        {
            switch (sortDirection)
            {
                case SortDirectionDto.Ascending:
                    return SortDirection.Ascending;
                case SortDirectionDto.Descending:
                    return SortDirection.Descending;
                // Any other value throws ArgumentOutOfRangeException rather than defaulting to
                // ascending.
                default:
                    throw new ArgumentOutOfRangeException("sortDirection");
            }
        }

        public static SortDirectionDto ToDto(this SortDirection sortDirection)
        {
            switch (sortDirection)
            {
                case SortDirection.Ascending:
                    return SortDirectionDto.Ascending;
                case SortDirection.Descending:
                    return SortDirectionDto.Descending;
                // The outgoing mapping keeps the same rule, so a new direction needs a case in
                // both methods.
                default:
                    throw new ArgumentOutOfRangeException("sortDirection");
            }
        }
    }
}
