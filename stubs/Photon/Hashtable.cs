// Stand-in for ExitGames.Client.Photon.Hashtable: a Dictionary<object, object> whose indexer gives null for missing keys.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object v;
                return key != null && TryGetValue(key, out v) ? v : null;
            }
            set { base[key] = value; }
        }
    }
}
