/*
 * Builds the JSON body for a device's notification registration, with Json.NET property names, in
 * a short form and a full form with VoIP key and bell sound.
 */
using Newtonsoft.Json;

namespace IPClient.Model
{
    public class NotificationInfoRequest
    {
        /// <summary>
        /// Private so instances come only from the two factory methods, which alone can set the
        /// private setters.
        /// </summary>
        private NotificationInfoRequest()
        {

        }

        [JsonProperty("deviceKey")]
        public string DeviceKey { get; private set; }

        [JsonProperty("deviceKeyVoip")]
        public string DeviceKeyVoip { get; private set; }

        [JsonProperty("floorBellSound")]
        public string FloorBellSound { get; private set; }

        [JsonProperty("notificationProvider")]
        public string NotificationProvider { get; private set; }

        /// <summary>
        /// DeviceKeyVoip and FloorBellSound stay null in this form.
        /// </summary>
        public static NotificationInfoRequest CreateOldEndPointModel(string deviceKey, string notificationProvider)
        {
            return new NotificationInfoRequest() { DeviceKey = deviceKey, NotificationProvider = notificationProvider };
        }

        /// <summary>
        /// Fills all four properties.
        /// </summary>
        public static NotificationInfoRequest CreateNewEndPointModel(string deviceKey, string notificationProvider, string deviceKeyVoip, string floorBellSound)
        {
            return new NotificationInfoRequest() { DeviceKey = deviceKey, DeviceKeyVoip = deviceKeyVoip, FloorBellSound = floorBellSound, NotificationProvider = notificationProvider };
        }
    }
}
