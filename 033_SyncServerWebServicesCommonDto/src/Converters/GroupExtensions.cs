using System.Linq;
using Sync.Common.Contracts;
using Sync.Server.WebServices.Common.Dto.Groups;
using Group = Sync.Common.Entities.Groups.Group;

namespace Sync.Server.WebServices.Common.Dto.Converters
{
    /// <summary>
    /// This class provides extension functions to work with group dtos and entities.
    /// </summary>
    public static class GroupExtensions
    {
        /// <summary>
        /// This function transforms the group entity to its dto representation.
        /// </summary>
        /// <param name="group">The group - must not be null.</param>
        /// <returns>The dto representation.</returns>
        public static GroupDto ToDto( this Group group )
        {
            Guard.NotNull( group, "group" );

            GroupDto groupDto = ContactExtensions.ToDto<GroupDto>( group );
            groupDto.MemberIdentities = group.MemberIdentities.ToArray();
            return groupDto;
        }

        /// <summary>
        /// This function transforms the group dto to its entity representation.
        /// </summary>
        /// <param name="groupDto">The group dto - must not be null.</param>
        /// <returns>The entity representation.</returns>
        public static Group ToEntity( this GroupDto groupDto )
        {
            Guard.NotNull( groupDto, "groupDto" );

            return Group
                .GetBuilder()
                .FromContactDto( groupDto )
                .WithMemberIdentities( groupDto.MemberIdentities )
                .Build();
        }
    }
}
