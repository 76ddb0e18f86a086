/*
 * Contract for turning free-form version text into a System.Version.
 */
using System;

namespace quadaRa.Core.Converter.Parser
{
    public interface IVersionParser
    {
        Version Parse(string versionText);
    }
}
