using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace TrackIt.Core.Configuration
{
    /// <summary>
    /// The settings file shipped next to the assembly, read once. It holds sections of parameters,
    /// each parameter a set of attributes. Relative paths in it are resolved against the
    /// assembly's folder.
    /// </summary>
    public static class SettingsFile
    {
        private const string FileName = "Purchasing.config.xml";

        private static readonly string Folder = Path.GetDirectoryName(typeof(SettingsFile).Assembly.Location);
        private static readonly Lazy<XElement> Root = new Lazy<XElement>(() => XElement.Load(ResolvePath(FileName)));

        /// <summary>
        /// Null when the file has no section of that name.
        /// </summary>
        public static ConfigurationSection GetSection(string name)
        {
            foreach (XElement section in Root.Value.Elements("section"))
            {
                if ((string)section.Attribute("name") == name)
                {
                    return new ConfigurationSection(section);
                }
            }
            return null;
        }

        public static string ResolvePath(string path)
        {
            return Path.Combine(Folder, path);
        }
    }

    public class ConfigurationSection
    {
        private readonly XElement _element;

        internal ConfigurationSection(XElement element)
        {
            _element = element;
        }

        public IEnumerable<ConfigurationParameter> Parameters
        {
            get
            {
                foreach (XElement parameter in _element.Elements("parameter"))
                {
                    yield return new ConfigurationParameter(parameter);
                }
            }
        }

        /// <summary>
        /// Null when the section has no parameter of that name.
        /// </summary>
        public ConfigurationParameter GetParameter(string name)
        {
            foreach (ConfigurationParameter parameter in Parameters)
            {
                if (parameter.Name == name)
                {
                    return parameter;
                }
            }
            return null;
        }
    }

    public class ConfigurationParameter
    {
        private readonly XElement _element;

        internal ConfigurationParameter(XElement element)
        {
            _element = element;
        }

        public string Name
        {
            get { return (string)_element.Attribute("name"); }
        }

        /// <summary>
        /// Null when the parameter has no attribute of that name.
        /// </summary>
        public ConfigurationAttribute GetAttribute(string name)
        {
            XAttribute attribute = _element.Attribute(name);
            return attribute == null ? null : new ConfigurationAttribute(attribute.Value);
        }
    }

    public class ConfigurationAttribute
    {
        internal ConfigurationAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
