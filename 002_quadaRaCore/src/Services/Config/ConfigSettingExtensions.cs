/*
 * Supplies the attribute that tags ConfigSetting members with required features and platforms,
 * plus extension methods that read it back through reflection. Each getter returns an empty array
 * when the member has no attribute or when the attribute's constructor left that list unset.
 */
using System;
using IPClient.Interfaces;
using Xamarin.Forms;

namespace quadaRa.Core.Services.Config
{
    [AttributeUsage(AttributeTargets.Field)]
    public class RequiredFeaturesAttribute : Attribute
    {
        /// <summary>
        /// Leaves RequiredPlatforms null, which GetRequiredPlatforms turns into an empty array, so
        /// any platform is accepted.
        /// </summary>
        public RequiredFeaturesAttribute(params Feature[] requiredFeatures)
        {
            RequiredFeatures = requiredFeatures;
        }

        public RequiredFeaturesAttribute(string platform, params Feature[] requiredFeatures)
        {
            RequiredPlatforms = new[] {platform};
            RequiredFeatures = requiredFeatures;
        }

        /// <summary>
        /// Leaves RequiredFeatures null, which GetRequiredFeatures turns into an empty array, so
        /// only the platform restricts the setting.
        /// </summary>
        public RequiredFeaturesAttribute(params string[] platforms)
        {
            RequiredPlatforms = platforms;
        }

        public RequiredFeaturesAttribute(Feature[] requiredFeatures, string[] platforms)
        {
            RequiredFeatures = requiredFeatures;
            RequiredPlatforms = platforms;
        }

        public Feature[] RequiredFeatures { get; }
        
        public string[] RequiredPlatforms { get; }
    }

    public static class SettingExtensions
    {
        public static Feature[] GetRequiredFeatures(this ConfigSetting setting)
        {
            return setting.GetAttribute<RequiredFeaturesAttribute>()?.RequiredFeatures ?? new Feature[] { };
        }
        
        public static string[] GetRequiredPlatforms(this ConfigSetting setting)
        {
            return setting.GetAttribute<RequiredFeaturesAttribute>()?.RequiredPlatforms ?? new string[] { };
        }

        private static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            // Finds the enum field with the value's name and reads only attributes declared on it,
            // not inherited ones; only the first match is returned.
            var attrs = value.GetType().GetMember(value.ToString())[0].GetCustomAttributes(typeof(T), false);
            return attrs.Length == 0 ? default : (T) attrs[0];
        }
    }
}
