/*
 * Pairs a component with a raw byte payload and gives the pair value equality, comparing the
 * component through its own Equals and the payload byte by byte, with a hash code built from the
 * same two parts.
 */
using System;
using System.Linq;

namespace quadaRa.Core.Services.SmartHome
{
    public class ValueUpdate
    {
        public IComponent Component { get; set; }

        public byte[] Payload { get; set; }

        protected bool Equals(ValueUpdate other)
        {
            // Two null payloads are equal, and one null against one non-null differs; otherwise
            // the bytes are compared in order.
            return Equals(Component, other.Component)
                   && (Payload == null || other.Payload == null
                       ? Payload == other.Payload
                       : Payload.SequenceEqual(other.Payload));
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Because the runtime types must match exactly, a subclass instance never equals a
            // base instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ValueUpdate) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = ( Component != null ? Component.GetHashCode() : 0 ) * 397;
                // The seed 17 keeps a null payload (0) apart from an empty one (17), and each byte
                // folds in as hash*31+b, so {1,2} gives (17*31+1)*31+2 = 16370.
                var payloadHashCode = Payload != null ? 17 : 0;
                foreach (var b in Payload ?? Array.Empty<byte>())
                {
                    payloadHashCode = payloadHashCode * 31 + b;
                }

                hashCode = hashCode * 397 ^ payloadHashCode;
                return hashCode;
            }
        }
    }
}
