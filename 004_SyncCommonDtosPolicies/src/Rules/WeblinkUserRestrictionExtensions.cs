/*
 * Converts weblink user restrictions in both directions between the entity enum and its DTO,
 * matching None, Registered and SameOrganization by member name; anything else throws
 * ArgumentException.
 */
using System;
using Sync.Common.Entities.Policies.Rules;

namespace Sync.Common.Dtos.Policies.Rules {
    public static class WeblinkUserRestrictionExtensions {
        public static WeblinkUserRestrictionDto ToDto(this WeblinkUserRestriction userRestriction) {
            // Matched by name, not by numeric value, so the two enums can order their members
            // differently.
            switch (userRestriction) {
                case WeblinkUserRestriction.None:
                    return WeblinkUserRestrictionDto.None;
                case WeblinkUserRestriction.Registered:
                    return WeblinkUserRestrictionDto.Registered;
                case WeblinkUserRestriction.SameOrganization:
                    return WeblinkUserRestrictionDto.SameOrganization;
                default:
                    // Reached for any entity value outside the three cases, such as an integer
                    // cast to the enum.
                    throw new ArgumentException("Invalid user restrictions");
            }
        }

        public static WeblinkUserRestriction ToEntity(this WeblinkUserRestrictionDto userRestrictionDto) {
            switch (userRestrictionDto) {
                case WeblinkUserRestrictionDto.None:
                    return WeblinkUserRestriction.None;
                case WeblinkUserRestrictionDto.Registered:
                    return WeblinkUserRestriction.Registered;
                case WeblinkUserRestrictionDto.SameOrganization:
                    return WeblinkUserRestriction.SameOrganization;
                default:
                    // The reverse mapping follows the same rule: (WeblinkUserRestrictionDto)3 has
                    // no named member and lands here.
                    throw new ArgumentException("Invalid user restriction");
            }
        }
    }
}
