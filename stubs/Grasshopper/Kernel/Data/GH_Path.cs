// Stand-in for the host's Grasshopper library (Grasshopper.Kernel.Data), written from Ivy's callers.
using System;
using System.Linq;

namespace Grasshopper.Kernel.Data
{
    /// <summary>The address of a branch in a data tree, e.g. {0;1}. Paths sort index by index.</summary>
    [Serializable]
    public class GH_Path : IComparable<GH_Path>, IEquatable<GH_Path>
    {
        private readonly int[] m_path;

        public GH_Path(params int[] args)
        {
            m_path = args == null ? new int[0] : (int[])args.Clone();
        }

        public GH_Path(GH_Path other)
        {
            m_path = (int[])other.m_path.Clone();
        }

        public int[] Indices => (int[])m_path.Clone();

        public int Length => m_path.Length;

        internal int this[int index] => m_path[index];

        /// <summary>Returns a new path with one more index at the end; this path stays as it is.</summary>
        public GH_Path AppendElement(int element)
        {
            int[] indices = new int[m_path.Length + 1];
            m_path.CopyTo(indices, 0);
            indices[m_path.Length] = element;
            return new GH_Path(indices);
        }

        public int CompareTo(GH_Path other)
        {
            if (other == null)
            {
                return 1;
            }
            int n = Math.Min(m_path.Length, other.m_path.Length);
            for (int i = 0; i < n; i++)
            {
                int c = m_path[i].CompareTo(other.m_path[i]);
                if (c != 0)
                {
                    return c;
                }
            }
            return m_path.Length.CompareTo(other.m_path.Length);
        }

        public bool Equals(GH_Path other)
        {
            return other != null && m_path.SequenceEqual(other.m_path);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as GH_Path);
        }

        public override int GetHashCode()
        {
            int hash = 17;
            foreach (int i in m_path)
            {
                hash = hash * 31 + i;
            }
            return hash;
        }

        public override string ToString()
        {
            return "{" + string.Join(";", m_path) + "}";
        }
    }
}
