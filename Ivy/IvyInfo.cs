/*
 * Describes the Ivy plugin assembly to Grasshopper through read-only property overrides that
 * supply its name, icon, description, identifier and author contact.
 */
using System;
using System.Drawing;

using Grasshopper.Kernel;

namespace Ivy
{
    public class IvyInfo : GH_AssemblyInfo
    {
        public override string Name => "Ivy";
        public override Bitmap Icon => Properties.Resources.icon_general;
        public override string Description => "Set of tools for working with meshes using graph theory. Unfolding, segmentation etc.";
        /// <summary>
        /// The identifier is a fixed literal, so every read returns the same Guid that Grasshopper
        /// uses to recognise this assembly.
        /// </summary>
        public override Guid Id => new Guid("9fe89649-e8e1-44dd-bbb5-86495e09e89a");
        public override string AuthorName => "Jordan Pike";
        public override string AuthorContact => "jordan@author.example";
        public IvyInfo() : base()
        { }
    }
}
