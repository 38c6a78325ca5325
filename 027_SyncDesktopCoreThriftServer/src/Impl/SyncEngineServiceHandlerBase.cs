/*
 * Base for Thrift service handlers that get their processors by type from an injected provider.
 * Not-found errors from the application entities are logged as warnings; all other errors are
 * logged at Error level.
 */
using System;
using NLog;
using Sync.Common.Contracts;
using Sync.Desktop.Core.Application.Entities;

namespace Sync.Desktop.Core.Thrift.Server.Impl
{
	public abstract class SyncEngineServiceHandlerBase : ServiceHandlerBase
	{
		private readonly IThriftServiceHandlerProcessorsProvider processorsProvider;

		protected SyncEngineServiceHandlerBase(IThriftServiceHandlerProcessorsProvider processorsProvider)
		{
			Guard.NotNull(processorsProvider, "processorsProvider");
			this.processorsProvider = processorsProvider;
		}

		protected override LogLevel GetExceptionLogLevel(Exception ex)
		{
			if (ex is Desktop.Core.Application.Entities.NotFoundException)
				return LogLevel.Warn;
			return LogLevel.Error;
		}

		protected T GetProcessor<T>() where T : class
		{
			return processorsProvider.GetProcessor<T>();
		}
	}
}
