/*
 * Represents one logged call built from a call-log response item. FromCallLogResponseInner copies
 * the id, date, file paths, status and names, and returns null when the id or date is missing.
 * None is a shared empty instance with ID 0 and state Viewed. MediaType is worked out from the
 * extension of MediaPath on first read and kept in _mediaType. Equality looks at ID and State
 * together, so the same call with a changed State is no longer equal.
 */
using System;
using IPClient.Extensions;
using IPClient.Interfaces;

namespace IPClient.Model {
    public class EscapedCall : IEscapedCall {
        public static readonly EscapedCall None = new EscapedCall();

        private EscapedCallMediaType _mediaType = EscapedCallMediaType.NotAvailable;

        private EscapedCall() {
            ID = 0;
            Date = DateTime.MinValue;
            PreviewImagePath = null;
            MediaPath = null;
            State = EscapedCallState.Viewed;
            Info = string.Empty;
            CameraName = string.Empty;
        }

        public int ID { get; private set; }
        public string Camera { get; private set; }
        public DateTime Date { get; private set; }
        public string Info { get; private set; }
        public string CameraName { get; private set; }
        public string AcceptedBy { get; set; }

        public bool HasMedia => !string.IsNullOrWhiteSpace(MediaPath);

        public EscapedCallMediaType MediaType {
            get {
                // NotAvailable marks "not yet resolved". An empty path caches None, a ".wav" path
                // caches Audio and a ".mp4" path caches Video. Any other ending, or a case change
                // such as ".MP4", leaves NotAvailable, so the check runs again on each read.
                if (_mediaType != EscapedCallMediaType.NotAvailable) return _mediaType;
                if (string.IsNullOrWhiteSpace(MediaPath))
                    _mediaType = EscapedCallMediaType.None;
                else if (MediaPath.EndsWith(".wav", StringComparison.Ordinal))
                    _mediaType = EscapedCallMediaType.Audio;
                else if (MediaPath.EndsWith(".mp4", StringComparison.Ordinal))
                    _mediaType = EscapedCallMediaType.Video;

                return _mediaType;
            }
        }

        public EscapedCallState State { get; set; }
        public string PreviewImagePath { get; private set; }
        public string MediaPath { get; private set; }

        public override bool Equals(object obj) {
            var e = obj as EscapedCall;
            // Any comparison with an ID of 0 is false, so None.Equals(None) returns false.
            if (e == null || e.ID == 0) return false;
            return ID == e.ID && State == e.State;
        }

        public override int GetHashCode() {
            // Only the ID is hashed, which stays consistent with Equals because equal instances
            // share an ID.
            return ID;
        }

        public static EscapedCall FromCallLogResponseInner(CallLogResponseInner inner) {
            var call = new EscapedCall();
            // Callers get null here and must check for it.
            if (!inner.Id.HasValue || !inner.DateTime.HasValue) return null;
            call.ID = inner.Id.Value;
            call.Date = inner.DateTime.Value;
            call.PreviewImagePath = inner.PicturePath;
            call.MediaPath = inner.MediaPath;
            call.State = inner.Status.ToEscapedCallState();
            call.Camera = inner.Address;
            call.Info = inner.Info;
            call.AcceptedBy = inner.AcceptedBy;
            // When Name is empty or whitespace, the camera's address is used as its display name.
            if (string.IsNullOrWhiteSpace(inner.Name))
                call.CameraName = inner.Address;
            else
                call.CameraName = inner.Name;

            return call;
        }
    }
}
