/*
 * Maps weblink access levels between the entity enum and the DTO enum, four members each way:
 * Preview, Read, Write and WriteOnly. Matching is by case label, not by numeric value, so the two
 * enums may number their members differently.
 */
using System;
using Sync.Common.Entities.Policies.Rules;

namespace Sync.Common.Dtos.Policies.Rules
{
    public static class WeblinkLevelExtensions
    {
        public static WeblinkLevelDto ToDto(this WeblinkLevel level)
        {
            switch (level)
            {
                case WeblinkLevel.Preview:
                    return WeblinkLevelDto.Preview;
                case WeblinkLevel.Read:
                    return WeblinkLevelDto.Read;
                case WeblinkLevel.Write:
                    return WeblinkLevelDto.Write;
                case WeblinkLevel.WriteOnly:
                    return WeblinkLevelDto.WriteOnly;
                default:
                    // Any level outside the four, such as a cast integer, throws instead of
                    // passing through.
                    throw new ArgumentException("Invalid weblink level value");
            }
        }

        public static WeblinkLevel ToEntity(this WeblinkLevelDto levelDto)
        {
            switch (levelDto)
            {
                case WeblinkLevelDto.Preview:
                    return WeblinkLevel.Preview;
                case WeblinkLevelDto.Read:
                    return WeblinkLevel.Read;
                case WeblinkLevelDto.Write:
                    return WeblinkLevel.Write;
                case WeblinkLevelDto.WriteOnly:
                    return WeblinkLevel.WriteOnly;
                default:
                    // Same guard on the DTO side, where an unknown level can come from JSON input.
                    throw new ArgumentException("invalid weblink level value");
            }
        }
    }
}
