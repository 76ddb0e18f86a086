using IPClient.Interfaces;

namespace IPClient.Model {
    /// <summary>
    /// A camera as the gateway lists it; two cameras are the same when their IDs match.
    /// </summary>
    public class CameraData : ICameraData {
        public string ID { get; private set; }
        public string Name { get; private set; }

        public static CameraData FromCameraResponseInner(CameraResponseInner inner) {
            return new CameraData { ID = inner.Id, Name = inner.Name };
        }

        public bool Equals(ICameraData other) {
            return other != null && ID == other.ID;
        }
    }
}
