/*
 * Gives service handlers one wrapper for every call. The work runs in DoInvoke, which logs any
 * exception at the level that GetExceptionLogLevel chooses and rethrows it through ExceptionMapper
 * as a Thrift exception. The Invoke overloads differ only in how they treat the result: they pass
 * it through, convert it with AutoMapper, or discard it for actions. InvokeAsync runs the same
 * wrapper on another thread and returns at once.
 */
namespace Sync.Desktop.Core.Thrift.Server.Impl
{
    using System;
    using System.Threading.Tasks;

    using NLog;

    using Sync.Common.Entities;
    using Sync.Common.Utils.Extensions;
    using Sync.Desktop.Core.Thrift.Common;

    using AutoMapper;

    using Logger = NLog.Logger;

    public abstract class ServiceHandlerBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        protected ServiceHandlerBase()
        {
            // The mapper configuration must exist before any Invoke call that converts results.
            MapperConfigurator.EnsureConfigured();
        }

        protected virtual LogLevel GetExceptionLogLevel(Exception ex)
        {
            return LogLevel.Error;
        }

        protected TResult Invoke<TFuncResult, TResult>(Func<TFuncResult> func)
        {
            return Mapper.Map<TFuncResult, TResult>(this.DoInvoke<TFuncResult>(func));
        }

        protected TResult Invoke<TResult>(Func<TResult> func)
        {
            return this.DoInvoke<TResult>(func);
        }

        protected void InvokeAsync(Action action)
        {
            Task.Factory.StartOnAnotherThread(() => this.Invoke<object>(action.ToFunc()));
        }

        protected void Invoke(Action action)
        {
            this.Invoke<object>(action.ToFunc());
        }

        protected virtual TFuncResult DoInvoke<TFuncResult>(Func<TFuncResult> func)
        {
            try
            {
                return func.Invoke();
            }
            catch (Exception ex)
            {
                var logLevel = this.GetExceptionLogLevel(ex);
                // Logging uses a ten-second interval passed to LogExceptionOnceEvery.
                Logger.LogExceptionOnceEvery(TimeSpan.FromSeconds(10), logLevel, ex, "An exception has occurred while processing request.");
                ExceptionMapper.RethrowAsThriftException(ex);
                // This is reached only if RethrowAsThriftException returns, and then the caller
                // gets the default value.
                return default(TFuncResult);
            }
        }
    }
}
