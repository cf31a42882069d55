/*
 * Holds a fixed description of a component instance. Every value, the port and process id
 * included, is passed as text to the constructor and stored in read-only properties, so an
 * instance never changes after it is made.
 */
using System;

namespace TrackIt.Framework.Component
{
    public enum ComponentInstanceType
    {
        Local
    }

    /// <summary>
    /// Describes a running component instance to its caller.
    /// </summary>
    public class InstanceInformation
    {
        /// <summary>
        /// Arguments go to the properties in the same order. None of them is checked, so null or
        /// empty text is kept as given.
        /// </summary>
        public InstanceInformation(string id, string name, string kind, string processId, string host,
            string port, string url, string implementationClass, string instanceType, string version)
        {
            Id = id;
            Name = name;
            Kind = kind;
            ProcessId = processId;
            Host = host;
            Port = port;
            Url = url;
            ImplementationClass = implementationClass;
            InstanceType = instanceType;
            Version = version;
        }

        public string Id { get; private set; }
        public string Name { get; private set; }
        public string Kind { get; private set; }
        public string ProcessId { get; private set; }
        public string Host { get; private set; }
        public string Port { get; private set; }
        public string Url { get; private set; }
        public string ImplementationClass { get; private set; }
        public string InstanceType { get; private set; }
        public string Version { get; private set; }
    }
}
