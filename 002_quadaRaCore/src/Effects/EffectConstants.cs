/*
 * Holds the namespace prefix for effect ids and builds ids from a type's simple name, e.g.
 * typeof(TouchEffect) gives "quadaRa.Core.Effects.TouchEffect".
 */
using System;

namespace quadaRa.Core.Effects
{
    public static class EffectConstants
    {
        public const string Namespace = "quadaRa.Core.Effects";

        public static string PrefixWithNamespace(this Type effectType)
        {
            return $"{Namespace}.{effectType.Name}";
        }
    }
}
