using System;

using TrackIt.Core.Configuration;

namespace TrackIt.Framework.Component
{
    /// <summary>
    /// The component framework's part of the settings file: one parameter per creation strategy,
    /// named "&lt;Type&gt;InstanceCreationStrategy", whose Class attribute names the strategy class.
    /// </summary>
    public static class RampComponentConfiguration
    {
        public static ConfigurationSection GetComponentFrameworkConfigurationSection()
        {
            return SettingsFile.GetSection("ComponentFramework");
        }
    }
}
