/*
 * Resolves service-handler dependencies by type from two tables, one of ready instances and one of
 * factories. GetProcessor returns a cached instance when one exists. Otherwise it runs the
 * registered factory, caches the result and returns it, so each factory runs at most once. With
 * neither an instance nor a factory, it throws InvalidOperationException. The constructor
 * registers the factory for ISyncEngineApplicationService, so that service is created on its first
 * request.
 */
namespace Sync.Desktop.Core.Thrift.Server.Impl
{
    using System;
    using System.Collections.Generic;

    using Sync.Common.Contracts;
    using Sync.Desktop.Core.Application;

    public abstract class ThriftServiceHandlerProcessorProviderBase : IThriftServiceHandlerProcessorsProvider
    {
        private readonly IDictionary<Type, object> processorsList = new Dictionary<Type, object>();

        private readonly IDictionary<Type, Func<object>> processorsFactories = new Dictionary<Type, Func<object>>();


        protected ThriftServiceHandlerProcessorProviderBase(
            Func<ISyncEngineApplicationService> syncEnginApplicationServiceFactory
            )
        {
            Guard.NotNull(syncEnginApplicationServiceFactory, "syncEnginApplicationServiceFactory");
            this.RegisterProcessorFactory(typeof(ISyncEngineApplicationService), syncEnginApplicationServiceFactory);
        }

        public T GetProcessor<T>() where T : class
        {
            if (this.processorsList.ContainsKey(typeof(T)))
            {
                return (T)this.processorsList[typeof(T)];
            }

            if (processorsFactories.ContainsKey(typeof(T)))
            {
                var result = (T)processorsFactories[typeof(T)]();
                this.RegisterProcessor(result);
                return result;
            }

            throw new InvalidOperationException(string.Format("Processor {0} is not registered", typeof(T)));
        }

        protected void RegisterProcessorFactory(Type processorType, Func<object> factory)
        {
            Guard.NotNull(processorType, "processorType");
            Guard.NotNull(factory, "factory");

            this.processorsFactories.Add(processorType, factory);
        }

        protected void RegisterProcessor<T>(T processor) where T : class
        {
            Guard.NotNull(processor, "processor");
            // The key is the compile-time T, so a processor must be registered as the interface
            // that callers ask for. A second registration for the same type throws from
            // Dictionary.Add.
            this.processorsList.Add(typeof(T), processor);
        }
    }
}
