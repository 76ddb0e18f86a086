namespace quadaRa.Core.Services.MQTT.Models
{
    /// <summary>
    /// The members are in the order of MQTT QoS 0, 1 and 2, so the integer values match the
    /// protocol levels.
    /// </summary>
    public enum QoSLevel
    {
        /// <summary>
        /// The message will be delivered no more than once
        /// </summary>
        AtMostOnce,

        /// <summary>
        /// The message will be delivered at least once
        /// </summary>
        AtLeastOnce,

        /// <summary>
        /// The message will be delivered exactly once
        /// </summary>
        ExactlyOnce
    }
}
