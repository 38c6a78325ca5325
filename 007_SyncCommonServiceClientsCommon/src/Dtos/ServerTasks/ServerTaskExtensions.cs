/*
 * Converts server tasks, their type and status enums, errors and per-type parameters between
 * entities and DTOs. Task conversion dispatches on the runtime type to build the matching
 * subclass, whose parameters go through their own ToDto or ToEntity. ID, status and error are then
 * handled once for both kinds. Reading a DTO needs an ID and a status, while the error is optional
 * in both directions. Every enum mapping throws ArgumentOutOfRangeException on a value it does not
 * name.
 */
using System;
using Sync.Common.Contracts;
using Sync.Common.Entities.ServerTasks;
using Sync.Common.Utils;

namespace Sync.Common.ServiceClients.Common.Dtos.ServerTasks
{
    public static class ServerTaskExtensions
    {
        public static ServerTaskDto ToDto(this ServerTask task)
        {
            Guard.NotNull(task, "task");

            // Only restore and trash tasks have cases; any other ServerTask subtype reaches
            // OtherwiseThrow with "Invalid task.". Type is not assigned because each DTO subclass
            // returns a fixed value.
            var taskDto = Switch<ServerTaskDto>.OnType(task)
                .Case<RestoreFileServerTask>(restoreTask =>
                    new RestoreFileServerTaskDto
                    {
                        Parameters = restoreTask.Parameters.ToDto(),
                    })
                .Case<TrashFileServerTask>(trashTask =>
                    new TrashFileServerTaskDto
                    {
                        Parameters = trashTask.Parameters.ToDto(),
                    })
                .OtherwiseThrow("Invalid task.")
                .Result;

            // The common fields are set after the switch, so each case only builds its
            // type-specific part. A null status or a null error stays null in the DTO.
            taskDto.ID = task.ID;
            taskDto.Status = task.Status?.ToDto();
            taskDto.Error = task.Error != null ? task.Error.ToDto() : null;

            return taskDto;
        }
        
        /// <summary>
        /// ID and status are guarded before dispatch and unwrapped with .Value below, which would
        /// throw InvalidOperationException on null. For example, a DTO with ID 7, status Running
        /// and no error becomes a task with ID 7, Running and a null error.
        /// </summary>
        public static ServerTask ToEntity(this ServerTaskDto taskDto)
        {
            Guard.NotNull(taskDto, "taskDto");
            Guard.NotNull(taskDto.ID, "taskDto", "taskDto.ID != null");
            Guard.NotNull(taskDto.Status, "taskDto", "taskDto.Status != null");

            // These values are resolved once here and captured by both case lambdas.
            var id = taskDto.ID.Value;
            var status = taskDto.Status.Value.ToEntity();
            // A missing error is allowed and yields a null entity error.
            var error = taskDto.Error != null ? taskDto.Error.ToEntity() : null;

            // The concrete DTO class picks the entity type; the Type property itself is not read.
            return Switch<ServerTask>.OnType(taskDto)
                .Case<RestoreFileServerTaskDto>(restoreTaskDto =>
                    new RestoreFileServerTask(id, status, restoreTaskDto.Parameters.ToEntity(), error))
                .Case<TrashFileServerTaskDto>(trashTaskDto =>
                    new TrashFileServerTask(id, status, trashTaskDto.Parameters.ToEntity(), error))
                .OtherwiseThrow("Invalid task.")
                .Result;
        }

        public static ServerTaskTypeDto ToDto(this ServerTaskType type)
        {
            switch (type)
            {
                case ServerTaskType.RestoreFile:
                    return ServerTaskTypeDto.RestoreFile;
                case ServerTaskType.TrashFile:
                    return ServerTaskTypeDto.TrashFile;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
        }

        public static ServerTaskType ToEntity(this ServerTaskTypeDto typeDto)
        {
            switch (typeDto)
            {
                case ServerTaskTypeDto.RestoreFile:
                    return ServerTaskType.RestoreFile;
                case ServerTaskTypeDto.TrashFile:
                    return ServerTaskType.TrashFile;
                default:
                    throw new ArgumentOutOfRangeException("typeDto");
            }
        }

        /// <summary>
        /// Status names map one to one across six states. Both directions must list the same
        /// states, or a value throws ArgumentOutOfRangeException.
        /// </summary>
        public static ServerTaskStatusDto ToDto(this ServerTaskStatus status)
        {
            switch (status)
            {
                case ServerTaskStatus.Pending:
                    return ServerTaskStatusDto.Pending;
                case ServerTaskStatus.Running:
                    return ServerTaskStatusDto.Running;
                case ServerTaskStatus.Canceling:
                    return ServerTaskStatusDto.Canceling;
                case ServerTaskStatus.Canceled:
                    return ServerTaskStatusDto.Canceled;
                case ServerTaskStatus.Completed:
                    return ServerTaskStatusDto.Completed;
                case ServerTaskStatus.Failed:
                    return ServerTaskStatusDto.Failed;
                default:
                    throw new ArgumentOutOfRangeException("status");
            }
        }

        public static ServerTaskStatus ToEntity(this ServerTaskStatusDto statusDto)
        {
            switch (statusDto)
            {
                case ServerTaskStatusDto.Pending:
                    return ServerTaskStatus.Pending;
                case ServerTaskStatusDto.Running:
                    return ServerTaskStatus.Running;
                case ServerTaskStatusDto.Canceling:
                    return ServerTaskStatus.Canceling;
                case ServerTaskStatusDto.Canceled:
                    return ServerTaskStatus.Canceled;
                case ServerTaskStatusDto.Completed:
                    return ServerTaskStatus.Completed;
                case ServerTaskStatusDto.Failed:
                    return ServerTaskStatus.Failed;
                default:
                    throw new ArgumentOutOfRangeException("statusDto");
            }
        }

        public static ServerTaskErrorDto ToDto(this ServerTaskError error)
        {
            Guard.NotNull(error, "error");

            // Code and message are copied as they are, including nulls.
            return new ServerTaskErrorDto
            {
                Code = error.Code,
                Message = error.Message,
            };
        }
        
        public static ServerTaskError ToEntity(this ServerTaskErrorDto errorDto)
        {
            Guard.NotNull(errorDto, "errorDto");

            return new ServerTaskError(errorDto.Code, errorDto.Message);
        }

        public static RestoreFileServerTaskParameters ToEntity(
            this RestoreFileServerTaskParametersDto parametersDto)
        {
            Guard.NotNull(parametersDto, "parametersDto");
            // Date is guarded and then unwrapped with .Value for the entity constructor. FileID is
            // passed through without any check.
            Guard.Requires(parametersDto.Date.HasValue, "parametersDto", "parametersDto.Date != null");

            return new RestoreFileServerTaskParameters(parametersDto.FileID, parametersDto.Date.Value);
        }

        public static RestoreFileServerTaskParametersDto ToDto(
            this RestoreFileServerTaskParameters parameters)
        {
            Guard.NotNull(parameters, "parameters");

            return new RestoreFileServerTaskParametersDto
            {
                FileID = parameters.FileID,
                Date = parameters.Date,
            };
        }

        public static TrashFileServerTaskParameters ToEntity(this TrashFileServerTaskParametersDto parametersDto)
        {
            Guard.NotNull(parametersDto, "parametersDto");

            // MaxRevision stays nullable and FileOwnerPath is passed unchecked. Unlike the restore
            // parameters, no field is required here.
            return new TrashFileServerTaskParameters(
                parametersDto.FileID, parametersDto.FileOwnerPath, parametersDto.MaxRevision);
        }

        public static TrashFileServerTaskParametersDto ToDto(this TrashFileServerTaskParameters parameters)
        {
            Guard.NotNull(parameters, "parameters");

            return new TrashFileServerTaskParametersDto
            {
                FileID = parameters.FileID,
                FileOwnerPath = parameters.FileOwnerPath,
                MaxRevision = parameters.MaxRevision,
            };
        }
    }
}
