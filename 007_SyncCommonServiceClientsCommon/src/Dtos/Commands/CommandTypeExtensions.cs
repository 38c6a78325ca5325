/*
 * Maps the wire command type onto the entity CommandType one case at a time. A received command
 * therefore gets its domain value by name, whatever numbers either enum uses.
 */
using System;
using Sync.Common.Entities.Events.ClientCommands;

namespace Sync.Common.ServiceClients.Common.Dtos.Commands
{
    public static class CommandTypeExtensions
    {
        public static CommandType ToEntity(this CommandTypeDto commandType)
        {
            switch (commandType)
            {
                case CommandTypeDto.Reset:
                    return CommandType.Reset;

                case CommandTypeDto.Reindex:
                    return CommandType.Reindex;

                case CommandTypeDto.Wipe:
                    return CommandType.Wipe;

                case CommandTypeDto.CreateDiagnosticReport:
                    return CommandType.CreateDiagnosticReport;

                case CommandTypeDto.ReuploadFile:
                    return CommandType.ReuploadFile;

                case CommandTypeDto.ReapplyAdminPolicy:
                    return CommandType.ReapplyAdminPolicy;

                // Any CommandTypeDto value with no case above throws here instead of returning a
                // default; this includes an integer cast to the enum that matches no member.
                default:
                    throw new ArgumentOutOfRangeException("commandType");
            }
        }
    }
}
