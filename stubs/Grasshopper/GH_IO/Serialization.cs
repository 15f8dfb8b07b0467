// Stand-in for the host's Grasshopper library (GH_IO.Serialization), written from Ivy's callers:
// an archive of named values, enough for the Write/Read calls of Ivy's components and MGraphGoo.
using System;
using System.Collections.Generic;

namespace GH_IO.Serialization
{
    /// <summary>Objects that write themselves into an archive chunk and read themselves back.</summary>
    public interface GH_ISerializable
    {
        bool Write(GH_IWriter writer);
        bool Read(GH_IReader reader);
    }

    /// <summary>Writing side of an archive chunk.</summary>
    public interface GH_IWriter
    {
        void SetBoolean(string item_name, bool item_value);
        void SetByteArray(string item_name, byte[] item_value);
    }

    /// <summary>Reading side of an archive chunk.</summary>
    public interface GH_IReader
    {
        bool ItemExists(string item_name);
        bool TryGetBoolean(string item_name, ref bool value);
        byte[] GetByteArray(string item_name);
    }

    /// <summary>A named chunk of an archive that stores named values; it is both writer and reader.</summary>
    public class GH_Chunk : GH_IWriter, GH_IReader
    {
        private readonly Dictionary<string, object> m_items = new Dictionary<string, object>();

        public GH_Chunk(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void SetBoolean(string item_name, bool item_value)
        {
            m_items[item_name] = item_value;
        }

        public void SetByteArray(string item_name, byte[] item_value)
        {
            m_items[item_name] = item_value == null ? null : (byte[])item_value.Clone();
        }

        public bool ItemExists(string item_name)
        {
            return m_items.ContainsKey(item_name);
        }

        public bool TryGetBoolean(string item_name, ref bool value)
        {
            object item;
            if (!m_items.TryGetValue(item_name, out item) || !(item is bool))
            {
                return false;
            }
            value = (bool)item;
            return true;
        }

        public byte[] GetByteArray(string item_name)
        {
            byte[] data = (byte[])Item(item_name);
            return data == null ? null : (byte[])data.Clone();
        }

        private object Item(string item_name)
        {
            object item;
            if (!m_items.TryGetValue(item_name, out item))
            {
                throw new KeyNotFoundException("Item '" + item_name + "' does not exist in chunk '" + Name + "'");
            }
            return item;
        }
    }

    /// <summary>An archive: one top level chunk that objects write into and read back from.</summary>
    public class GH_Archive
    {
        private GH_Chunk m_root;

        public GH_IWriter CreateTopLevelNode(string name)
        {
            m_root = new GH_Chunk(name);
            return m_root;
        }

        public GH_IReader GetRootNode => m_root;
    }
}
