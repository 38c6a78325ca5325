/*
 * Extension methods on a Unity container that pair each registration with a lifetime manager. The
 * Singleton helpers use ContainerControlledLifetimeManager, so the container keeps one instance
 * per registration. The InstancePerContext helpers use HierarchicalLifetimeManager, so each child
 * container resolves its own instance. The generic overloads forward to the Type-based ones, and
 * their where TTo : TFrom constraint moves the type-compatibility check to compile time.
 */
using System;
using Microsoft.Practices.Unity;


namespace Sync.Desktop.Core.Common.Unity
{
    public static class UnityContainerExtensions
    {
        public static IUnityContainer RegisterInstanceAsSingleton<T>(this IUnityContainer container, object instance)
        {
            // A null instance also fails the is check, so null is rejected with the same
            // ArgumentException.
            if(!(instance is T))
            {
                throw new ArgumentException(string.Format("Instance is not {0}.", typeof(T).FullName));
            }

            // Registering an existing instance under this lifetime manager makes the container
            // return that same object for every resolve of T.
            return container.RegisterInstance(typeof (T), instance, new ContainerControlledLifetimeManager());
        }

        public static IUnityContainer RegisterTypeAsSingleton(this IUnityContainer container, Type from, Type to,
            params InjectionMember[] injectionMembers)
        {
            return container.RegisterType(from, to, new ContainerControlledLifetimeManager(), injectionMembers);
        }

        public static IUnityContainer RegisterTypeAsSingleton<TTo>(this IUnityContainer container,
            params InjectionMember[] injectionMembers)
        {
            // Registers TTo as its own type, with no separate interface mapping.
            return container.RegisterType<TTo>(new ContainerControlledLifetimeManager(), injectionMembers);
        }

        public static IUnityContainer RegisterTypeAsSingleton<TFrom, TTo>(this IUnityContainer container,
            params InjectionMember[] injectionMembers) where TTo : TFrom
        {
            return RegisterTypeAsSingleton(container, typeof(TFrom), typeof(TTo), injectionMembers);
        }

        public static IUnityContainer RegisterTypeAsInstancePerContext(this IUnityContainer container, Type from,
            Type to, params InjectionMember[] injectionMembers)
        {
            return container.RegisterType(from, to, new HierarchicalLifetimeManager(), injectionMembers);
        }

        public static IUnityContainer RegisterTypeAsInstancePerContext(this IUnityContainer container, Type from, Type to,
            string name, params InjectionMember[] injectionMembers)
        {
            // The name lets several implementations of the same from type coexist, each resolved
            // by its name.
            return container.RegisterType(from, to, name, new HierarchicalLifetimeManager(), injectionMembers);
        }

        public static IUnityContainer RegisterTypeAsInstancePerContext<TFrom, TTo>(this IUnityContainer container,
            params InjectionMember[] injectionMembers) where TTo : TFrom
        {
            return RegisterTypeAsInstancePerContext(container, typeof(TFrom), typeof(TTo), injectionMembers);
        }

        public static IUnityContainer RegisterTypeAsInstancePerContext<TFrom, TTo>(this IUnityContainer container, string name,
            params InjectionMember[] injectionMembers) where TTo : TFrom
        {
            return RegisterTypeAsInstancePerContext(container, typeof(TFrom), typeof(TTo),name, injectionMembers);
        }
    }
}
