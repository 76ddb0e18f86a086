/*
 * Holds an MQTT message's topic, payload, QoS level and retain flag, with value equality that
 * compares payloads byte by byte and a hash built from the same four parts.
 */
using System.Linq;

namespace quadaRa.Core.Services.MQTT.Models
{
    public class MQTTMessage
    {
        public string Topic { get; set; }
        public byte[] Payload { get; set; }
        public QoSLevel QualityOfServiceLevel { get; set; }
        public bool Retain { get; set; }

        #region Equality Members

        protected bool Equals(MQTTMessage other)
        {
            // A null payload equals only another null payload; an empty array never equals null.
            return Topic == other.Topic && 
                   (Payload == null || other.Payload == null ? Payload == other.Payload : Payload.SequenceEqual(other.Payload)) && QualityOfServiceLevel == other.QualityOfServiceLevel && Retain == other.Retain;
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(null, obj)) return false;
            if(ReferenceEquals(this, obj)) return true;
            // The exact type check stops a subclass instance from equalling a base instance.
            if(obj.GetType() != GetType()) return false;
            return Equals((MQTTMessage)obj);
        }

        public override int GetHashCode()
        {
            // Lets the multiplications wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = (Topic != null ? Topic.GetHashCode() : 0);
                // Seeding 17 keeps an empty payload's hash apart from null's 0; payload {1,2}
                // gives (17*31+1)*31+2 = 16370.
                var payloadHash = Payload != null ? 17 : 0;
                foreach(var b in Payload ?? new byte[0])
	                payloadHash = payloadHash * 31 + b;
                hashCode = (hashCode * 397) ^ payloadHash;
                hashCode = (hashCode * 397) ^ (int)QualityOfServiceLevel;
                hashCode = (hashCode * 397) ^ Retain.GetHashCode();
                return hashCode;
            }
        }

        #endregion
    }
}
