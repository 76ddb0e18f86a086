/*
 * Declares one smart home component: its id, its label, the kind of device it is, such as a light
 * or a temperature sensor, and how it is controlled, such as a toggle or a slider.
 */
using Newtonsoft.Json;

namespace quadaRa.Core.Services.SmartHome
{
    public enum ComponentType
    {
        Undefined,
        Light,
        Curtain,
        Window,
        DoorOpener,
        Temperature,
        Humidity,
        Brightness
    }

    public enum ControlType
    {
        Undefined,
        Taster,
        Toggle,
        UpDownSwitch,
        Slider,
        Textbox
    }

    public interface IComponent
    {
        string Id { get; set; }
        string Label { get; set; }
        ComponentType ComponentType { get; set; }
        ControlType ControlType { get; set; }

        /// <summary>
        /// Marked for Newtonsoft.Json to skip, so TopicPath is not written to JSON output.
        /// </summary>
        [JsonIgnore]
        string TopicPath { get; set; }
    }
}
