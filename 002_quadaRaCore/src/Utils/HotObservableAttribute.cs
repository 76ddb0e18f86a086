/*
 * A marker attribute with no members, allowed once per field, property, parameter, generic
 * parameter or return value.
 */
using System;

namespace quadaRa.Core.Utils
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.GenericParameter | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.ReturnValue, AllowMultiple = false, Inherited = false)]
    public class HotObservableAttribute : Attribute
    {
    }
}
