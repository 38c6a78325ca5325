/*
 * Turns service responses that pair a DTO with a revision into the same pairing over domain
 * entities, for policies, server tasks, task lists and file locks. Each overload checks the
 * wrapper with Guard.NotNull, converts Value through that DTO type's ToEntity, and passes Revision
 * through unchanged.
 */
using Sync.Common.Contracts;
using Sync.Common.Dtos.Policies;
using Sync.Common.Entities.Files;
using Sync.Common.Entities.Policies;
using Sync.Common.Entities.ServerTasks;
using System.Collections.Generic;
using System.Linq;
using Sync.Common.ServiceClients.Common.Dtos;
using Sync.Common.ServiceClients.Common.Dtos.Files;
using Sync.Common.ServiceClients.Common.Dtos.ServerTasks;
namespace Sync.Common.ServiceClients.Metadata.Impl
{
    public static class ResultWithRevisionExtensions
    {
        public static ResultWithRevision<Policy> ToEntity(this ResultWithRevision<PolicyDto> resultDto)
        {
            // Only the wrapper is checked here; Value is handed to ToEntity without its own null
            // check.
            Guard.NotNull(resultDto, nameof(resultDto));

            return new ResultWithRevision<Policy>(resultDto.Value.ToEntity(), resultDto.Revision);
        }
        public static ResultWithRevision<ServerTask> ToEntity(this ResultWithRevision<ServerTaskDto> resultDto)
        {
            Guard.NotNull(resultDto, nameof(resultDto));

            return new ResultWithRevision<ServerTask>(resultDto.Value.ToEntity(), resultDto.Revision);
        }
        public static ResultWithRevision<IEnumerable<ServerTask>> ToEntity(this ResultWithRevision<ListResultDto<ServerTaskDto>> resultDto)
        {
            Guard.NotNull(resultDto, nameof(resultDto));

            // Select is lazy, so items are converted only when the caller enumerates the result,
            // and again on each later enumeration. A null Items makes Select throw at once, and a
            // null Value throws before that.
            return new ResultWithRevision<IEnumerable<ServerTask>>(resultDto.Value.Items.Select(item => item.ToEntity()), resultDto.Revision);
        }
        public static ResultWithRevision<FileLock> ToEntity(this ResultWithRevision<FileLockDto> resultDto)
        {
            Guard.NotNull(resultDto, nameof(resultDto));

            return new ResultWithRevision<FileLock>(resultDto.Value.ToEntity(), resultDto.Revision);
        }

    }
}
