/*
 * Maps client categories between the entity and DTO enums; only Corporate and Personal are
 * handled, matched by name rather than numeric value.
 */
using System;
using Sync.Common.Entities;

namespace Sync.Common.Dtos
{
    public static class ClientCategoryExtensions
    {
        public static ClientCategoryDto ToDto(this ClientCategory clientCategory)
        {
            switch (clientCategory)
            {
                case ClientCategory.Corporate:
                    return ClientCategoryDto.Corporate;
                case ClientCategory.Personal:
                    return ClientCategoryDto.Personal;
            }

            // Reached when the switch has no matching case, for example an integer cast to the
            // enum, so conversion never returns an unmapped category.
            throw new ArgumentException("unknown client category");
        }

        public static ClientCategory ToEntity(this ClientCategoryDto clientCategoryDto)
        {
            switch (clientCategoryDto)
            {
                case ClientCategoryDto.Corporate:
                    return ClientCategory.Corporate;
                case ClientCategoryDto.Personal:
                    return ClientCategory.Personal;
            }

            throw new ArgumentException("unknown client category");
        }
    }
}
