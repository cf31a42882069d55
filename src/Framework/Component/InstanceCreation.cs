using System;
using System.Collections.Generic;

namespace TrackIt.Framework.Component
{
    /// <summary>
    /// How a component's implementation object is obtained. The settings name one of these.
    /// </summary>
    public enum InstanceCreationStrategyType
    {
        Singleton,
        AlwaysCreate,
        ObjectPool,
        NonstaticSingleton
    }

    /// <summary>
    /// A component implementation records the strategy that produced it.
    /// </summary>
    public interface IComponentImpl
    {
        InstanceCreationStrategyType CreationStrategyType { get; }
    }

    public interface IInstanceCreationStrategy
    {
        object GetInstance(string className);
    }

    /// <summary>
    /// One instance per class name for the whole process.
    /// </summary>
    public class SingletonInstanceCreationStrategy : IInstanceCreationStrategy
    {
        private static readonly Dictionary<string, object> Instances = new Dictionary<string, object>();

        public object GetInstance(string className)
        {
            lock (Instances)
            {
                object instance;
                if (!Instances.TryGetValue(className, out instance))
                {
                    instance = AlwaysCreateInstanceCreationStrategy.CreateInstance(className);
                    Instances[className] = instance;
                }
                return instance;
            }
        }
    }

    /// <summary>
    /// A new instance on every call.
    /// </summary>
    public class AlwaysCreateInstanceCreationStrategy : IInstanceCreationStrategy
    {
        public object GetInstance(string className)
        {
            return CreateInstance(className);
        }

        internal static object CreateInstance(string className)
        {
            return Activator.CreateInstance(Type.GetType(className, true));
        }
    }
}
