/*
 * Wraps a set of items so it can serve as a dictionary key or set member: two NodeSets are equal
 * when they hold the same items in any order. Hashing sorts the items first, so for ints both {1,
 * 2} and {2, 1} give (17 * 31 + 1) * 31 + 2 = 16370.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;




namespace Ivy
{
    [Serializable]
    public class NodeSet<T> : IEquatable<NodeSet<T>>
    {
        private readonly HashSet<T> set;


        public NodeSet(IEnumerable<T> items)
        {
            set = new HashSet<T>(items);
        }


        // The set is filled only by its own deserialization callback, which may come after a
        // dictionary keyed by this NodeSet asks for its hash; fill it as soon as this is read.
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            set.OnDeserialization(null);
        }


        public override bool Equals(object obj)
        {
            return Equals(obj as NodeSet<T>);
        }


        public bool Equals(NodeSet<T> other)
        {
            return other != null && set.Count == other.set.Count && set.All(other.set.Contains);
        }


        public override int GetHashCode()
        {
            int hash = 17;
            // OrderBy uses the default comparer, so items must be comparable for hashing to work.
            foreach (var item in set.OrderBy(x => x))
            {
                hash = hash * 31 + item.GetHashCode();
            }
            return hash;
        }
    }
}
