// Stand-in for the host's Grasshopper library (Grasshopper.Kernel.Data), written from Ivy's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public enum GH_SimplificationMode
    {
        /// <summary>Drop the leading path indices that all paths share.</summary>
        CollapseLeadingOverlaps,
        /// <summary>Drop the leading and the trailing path indices that all paths share.</summary>
        CollapseAllOverlaps
    }

    /// <summary>A data tree seen without its item type.</summary>
    public interface IGH_Structure
    {
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
        int DataCount { get; }
    }

    /// <summary>
    /// A data tree: branches of items, each under a path, kept sorted by path. Enumerating the
    /// structure gives all its items, branch after branch.
    /// </summary>
    public class GH_Structure<T> : IGH_Structure, IEnumerable<T> where T : IGH_Goo
    {
        private SortedList<GH_Path, List<T>> m_data = new SortedList<GH_Path, List<T>>();

        public GH_Structure()
        {
        }

        public IList<GH_Path> Paths => m_data.Keys;

        public IList<List<T>> Branches => m_data.Values;

        public int DataCount => m_data.Values.Sum(x => x.Count);

        /// <summary>The branch at the path, or null when there is none.</summary>
        public List<T> get_Branch(GH_Path path)
        {
            List<T> branch;
            return m_data.TryGetValue(path, out branch) ? branch : null;
        }

        IList IGH_Structure.get_Branch(GH_Path path)
        {
            return get_Branch(path);
        }

        /// <summary>The branch at the path, or null when there is none (method form of get_Branch).</summary>
        public List<T> Branch(GH_Path path)
        {
            return get_Branch(path);
        }

        /// <summary>The item at the index of the branch, or null when there is none.</summary>
        public T get_DataItem(GH_Path path, int index)
        {
            List<T> branch = get_Branch(path);
            if (branch == null || index < 0 || index >= branch.Count)
            {
                return default(T);
            }
            return branch[index];
        }

        public List<T> get_DataList(GH_Path path)
        {
            return get_Branch(path);
        }

        public bool PathExists(GH_Path path)
        {
            return m_data.ContainsKey(path);
        }

        /// <summary>The branch at the path, created empty when missing.</summary>
        public List<T> EnsurePath(GH_Path path)
        {
            List<T> branch;
            if (!m_data.TryGetValue(path, out branch))
            {
                branch = new List<T>();
                m_data.Add(new GH_Path(path), branch);
            }
            return branch;
        }

        /// <summary>Appends to the last branch, or to {0} when the structure has none.</summary>
        public void Append(T data)
        {
            Append(data, m_data.Count == 0 ? new GH_Path(0) : m_data.Keys[m_data.Count - 1]);
        }

        public void Append(T data, GH_Path path)
        {
            EnsurePath(path).Add(data);
        }

        public void AppendRange(IEnumerable<T> data, GH_Path path)
        {
            EnsurePath(path).AddRange(data);
        }

        public void Clear()
        {
            m_data.Clear();
        }

        public List<T> FlattenData()
        {
            return m_data.Values.SelectMany(x => x).ToList();
        }

        public IEnumerable<IGH_Goo> AllData(bool skipNulls)
        {
            foreach (List<T> branch in m_data.Values)
            {
                foreach (T item in branch)
                {
                    if (skipNulls && item == null)
                    {
                        continue;
                    }
                    yield return item;
                }
            }
        }

        /// <summary>The index (in Paths) of the path with the most indices, or -1 when empty.</summary>
        public int LongestPathIndex()
        {
            int index = -1;
            for (int i = 0; i < m_data.Count; i++)
            {
                if (index < 0 || m_data.Keys[i].Length > m_data.Keys[index].Length)
                {
                    index = i;
                }
            }
            return index;
        }

        /// <summary>A copy of the tree whose items are duplicates of these items.</summary>
        public GH_Structure<T> Duplicate()
        {
            GH_Structure<T> copy = new GH_Structure<T>();
            foreach (KeyValuePair<GH_Path, List<T>> pair in m_data)
            {
                copy.AppendRange(pair.Value.Select(x => x == null ? default(T) : (T)x.Duplicate()), pair.Key);
            }
            return copy;
        }

        /// <summary>
        /// Drops the path indices that every path shares: the leading ones, and with
        /// CollapseAllOverlaps the trailing ones too. Every path keeps at least one index.
        /// </summary>
        public void Simplify(GH_SimplificationMode mode)
        {
            if (m_data.Count == 0)
            {
                return;
            }
            List<GH_Path> paths = m_data.Keys.ToList();
            GH_Path first = paths[0];
            int minLength = paths.Min(x => x.Length);
            int lead = 0;
            while (lead < minLength - 1 && paths.All(x => x[lead] == first[lead]))
            {
                lead++;
            }
            int trail = 0;
            if (mode == GH_SimplificationMode.CollapseAllOverlaps)
            {
                while (lead + trail < minLength - 1 && paths.All(x => x[x.Length - 1 - trail] == first[first.Length - 1 - trail]))
                {
                    trail++;
                }
            }
            if (lead == 0 && trail == 0)
            {
                return;
            }
            SortedList<GH_Path, List<T>> old = m_data;
            m_data = new SortedList<GH_Path, List<T>>();
            foreach (KeyValuePair<GH_Path, List<T>> pair in old)
            {
                int[] indices = pair.Key.Indices.Skip(lead).Take(pair.Key.Length - lead - trail).ToArray();
                AppendRange(pair.Value, new GH_Path(indices));
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_data.Values.SelectMany(x => x).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
