// Stands in for Photon's client library types in ExitGames.Client.Photon: Hashtable (the property
// and event container) and PhotonPeer (the low-level connection, here only its state).
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's Hashtable: a dictionary whose indexer gives null for a missing key.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public Hashtable() { }

        public new object this[object key]
        {
            get { object value; return TryGetValue(key, out value) ? value : null; }
            set { base[key] = value; }
        }

        /// <summary>Enumerates DictionaryEntry items, as the non-generic Hashtable does.</summary>
        public new IEnumerator<DictionaryEntry> GetEnumerator()
        {
            foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this)
                yield return new DictionaryEntry(pair.Key, pair.Value);
        }

        public override string ToString()
        {
            var parts = new List<string>();
            foreach (KeyValuePair<object, object> pair in (Dictionary<object, object>)this)
                parts.Add(pair.Key + "=" + pair.Value);
            return "{" + string.Join(", ", parts) + "}";
        }
    }

    /// <summary>State of the low-level connection.</summary>
    public enum PeerStateValue { Disconnected, Connecting, Connected, Disconnecting, InitializingApplication }

    /// <summary>The low-level connection of a client; only its state is kept.</summary>
    public class PhotonPeer
    {
        public PeerStateValue PeerState { get; internal set; }
    }
}
