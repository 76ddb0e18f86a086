/*
 * Wraps a string-keyed payload dictionary and reads notification fields from it. Cause falls back
 * to Unknown when its key is absent, while Gateway and DeviceId throw instead. Equality, hashing
 * and the operators all compare the key/value pairs sorted by key, so dictionary insertion order
 * does not matter.
 */
using System.Collections.Generic;
using System.Linq;

namespace quadaRa.Core.Services.PushNotification
{
    public class Notification
    {
        public NotificationCause Cause
        {
            get
            {
                return MeltenexPayload.TryGetValue("cause", out string cause)
                    ? cause.ToNotificationCause()
                    : NotificationCause.Unknown;
            }
        }

        public string Gateway
        {
            get
            {
                return MeltenexPayload.TryGetValue("gateway", out string gateway)
                    ? gateway
                    : throw new System.InvalidOperationException("no 'gateway' in meltenex payload");
            }
        }

        public string DeviceId
        {
            get
            {
                return MeltenexPayload.TryGetValue("device-id", out string deviceId)
                    ? deviceId
                    : throw new System.InvalidOperationException("no 'device-id' in meltenex payload");
            }
        }

        public Dictionary<string, string> MeltenexPayload { get; }

        /// <summary>
        /// A null payload is rejected here, so every member below can use MeltenexPayload without a
        /// null check.
        /// </summary>
        public Notification(Dictionary<string, string> meltenexPayload)
        {
            MeltenexPayload = meltenexPayload ?? throw new System.NullReferenceException("meltenex payload is null");
        }

        public override bool Equals(object obj)
        {
            if (obj is Notification other)
            {
                // Keys in a dictionary are unique, so with equal counts both sorted sequences have
                // the same length and the loop below visits every pair.
                if (MeltenexPayload.Count != other.MeltenexPayload.Count) return false;

                using (var keysAndValues = MeltenexPayload.OrderBy(kvp => kvp.Key).GetEnumerator())
                using (var otherKeysAndValues = other.MeltenexPayload.OrderBy(kvp => kvp.Key).GetEnumerator())
                while (keysAndValues.MoveNext() && otherKeysAndValues.MoveNext())
                {
                    if (keysAndValues.Current.Key != otherKeysAndValues.Current.Key) return false;
                    if (keysAndValues.Current.Value != otherKeysAndValues.Current.Value) return false;
                }

                return true;
            }


            return false;
        }

        public override int GetHashCode()
        {
            // Sorting by key makes the result independent of insertion order. An empty payload
            // returns 13, and a single pair gives (13*7 + keyHash)*7 + valueHash = 637 + 7*keyHash
            // + valueHash.
            var hash = 13;

            foreach (var meltenexKeyAndValue in MeltenexPayload.OrderBy(kvp => kvp.Key))
            {
                hash = (hash * 7) + meltenexKeyAndValue.Key.GetHashCode();
                hash = (hash * 7) + meltenexKeyAndValue.Value.GetHashCode();
            }

            return hash;
        }

        public override string ToString()
        {
            // Pairs follow dictionary enumeration order, not sorted order, and Trim drops the
            // leading newline; {a:1, b:2} yields "a:1\nb:2", and an empty payload yields "".
            return MeltenexPayload
                .Aggregate("", (s, kv) => s + "\n" + kv.Key + ":" + kv.Value)
                .Trim();
        }

        /// <summary>
        /// The static object.Equals returns true when both operands are null and false when only
        /// one is, before it calls the instance Equals.
        /// </summary>
        public static bool operator ==(Notification a, Notification b) => Equals(a, b);
        public static bool operator !=(Notification a, Notification b) => !(a == b);
    }
}
