/*
 * A data-contract status message carrying a connection state, certificate, error text and warning
 * list, converted to and from JSON bytes with DataContractJsonSerializer. The state enum is not
 * itself a data member; it travels as its name under the JSON key "Status" through the internal
 * string property. Equality compares every field, with warnings compared element by element.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Runtime.Serialization;

namespace CommonLib
{
    [DataContract]
    public class StatusMessage
    {
        [DataMember]
        public List<string> Warnings { get; set; } = new List<string>();

        /// <summary>
        /// The default argument makes a message built with no state start as Disconnected.
        /// </summary>
        public StatusMessage(ConnectionState status = ConnectionState.Disconnected)
        {
            SecureBoardState = status;
        }

        [DataMember]
        public string Certificate { get; set; }

        [DataMember]
        public string Error { get; set; }

        public ConnectionState SecureBoardState { get; set; }

        [DataMember(Name = "Status")]
        internal string SecureBoardStateString
        {
            get
            {
                return SecureBoardState.ToString();
            }
            set
            {
                // Enum.Parse is case-sensitive here, so an unknown or differently cased name
                // throws ArgumentException and a null value throws ArgumentNullException during
                // deserialization.
                SecureBoardState = (ConnectionState)Enum.Parse(typeof(ConnectionState), value);
            }
        }

        /// <summary>
        /// Reads only the count bytes starting at index; the serializer skips constructors and
        /// field initializers, so Warnings is null when the JSON has no Warnings key.
        /// </summary>
        public static StatusMessage FromJson(byte[] json, int index, int count)
        {
            var serializer = new DataContractJsonSerializer(typeof(StatusMessage));
            using (var ms = new MemoryStream(json, index, count))
            {
                return serializer.ReadObject(ms) as StatusMessage;
            }
        }

        public static bool operator !=(StatusMessage left, StatusMessage right)
        {
            return !(left == right);
        }

        public static bool operator ==(StatusMessage left, StatusMessage right)
        {
            // The default comparer settles nulls before calling Equals, so two nulls compare equal
            // and a single null compares unequal.
            return EqualityComparer<StatusMessage>.Default.Equals(left, right);
        }

        public override bool Equals(object obj)
        {
            StatusMessage other = obj as StatusMessage;
            return (((object)other != null) && (this.Certificate == other.Certificate)
                && (this.Error == other.Error)
                && (this.SecureBoardState == other.SecureBoardState) 
                && (this.Warnings == other.Warnings || (this.Warnings != null && other.Warnings != null && this.Warnings.SequenceEqual(other.Warnings))));
        }

        public override int GetHashCode()
        {
            int hashCode = -1538816206;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Certificate);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Error);
            hashCode = hashCode * -1521134295 + SecureBoardState.GetHashCode();
            // Only the warning count (−1 for null) is hashed, which stays consistent with Equals
            // because equal lists have equal counts.
            hashCode = hashCode * -1521134295 + (Warnings?.Count ?? -1);
            return hashCode;
        }

        public byte[] ToJson()
        {
            var serializer = new DataContractJsonSerializer(typeof(StatusMessage));
            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, this);
                return ms.ToArray();
            }
        }
    }
}
