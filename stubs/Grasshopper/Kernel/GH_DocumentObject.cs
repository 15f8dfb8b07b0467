// Stand-in for the host's Grasshopper library (Grasshopper.Kernel), written from Ivy's callers.
// There is no document or canvas: undo records and preview expiry have nothing to act on.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
    /// <summary>Base of every object on the canvas: its description, menu and archive hooks.</summary>
    public abstract class GH_DocumentObject
    {
        protected GH_DocumentObject(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name;
            NickName = nickname;
            Description = description;
            Category = category;
            SubCategory = subCategory;
        }

        public string Name { get; set; }
        public string NickName { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        internal string SubCategory { get; set; }

        public abstract Guid ComponentGuid { get; }

        public virtual GH_Exposure Exposure => GH_Exposure.primary;

        protected virtual Bitmap Icon => null;

        /// <summary>Adds the object's own items to its context menu.</summary>
        public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
        }

        /// <summary>Adds a menu item whose click runs the handler, and returns it.</summary>
        public static ToolStripMenuItem Menu_AppendItem(ToolStrip menu, string text, EventHandler click, bool enabled, bool @checked)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            item.Enabled = enabled;
            item.Checked = @checked;
            if (click != null)
            {
                item.Click += click;
            }
            menu.Items.Add(item);
            return item;
        }

        /// <summary>Records an undo event in the object's document; without a document there is none.</summary>
        public Guid RecordUndoEvent(string name)
        {
            return Guid.Empty;
        }

        public virtual void ExpireSolution(bool recompute)
        {
        }

        public virtual void ExpirePreview(bool redraw)
        {
        }

        public virtual bool Write(GH_IWriter writer)
        {
            return true;
        }

        public virtual bool Read(GH_IReader reader)
        {
            return true;
        }
    }

    /// <summary>An object that holds data and runtime messages.</summary>
    public abstract class GH_ActiveObject : GH_DocumentObject
    {
        private readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> m_messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

        protected GH_ActiveObject(string name, string nickname, string description, string category, string subCategory)
          : base(name, nickname, description, category, subCategory)
        {
        }

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text)
        {
            m_messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
        }

        /// <summary>The runtime messages of one level, in the order they were added.</summary>
        public virtual IList<string> RuntimeMessages(GH_RuntimeMessageLevel level)
        {
            return m_messages.Where(x => x.Key == level).Select(x => x.Value).ToList();
        }

        internal virtual void ClearRuntimeMessages()
        {
            m_messages.Clear();
        }

        /// <summary>Drops the data and the runtime messages.</summary>
        public virtual void ClearData()
        {
            ClearRuntimeMessages();
        }

        public virtual void CollectData()
        {
        }

        public virtual void ComputeData()
        {
        }
    }
}
