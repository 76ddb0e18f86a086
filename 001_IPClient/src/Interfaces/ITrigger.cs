/*
 * Defines control elements through a kind enum, fixed type-name strings and a trigger interface.
 * In that interface, only the value and the icon hint are settable.
 */
using System;
namespace IPClient.Interfaces
{
    public enum TypeEnum
    {
        Trigger,
        Boolean
    }

    public static class TriggerType
    {
        public const string OpenDoor = "Open";
        public const string ToggleLight = "LightKey";
    }

    public interface ITrigger
    {
        string Id { get; }
        string Name { get; }
        TypeEnum Type { get; }
        bool? Value { get; set; }
        string IconHint { get; set; }
    }
}
