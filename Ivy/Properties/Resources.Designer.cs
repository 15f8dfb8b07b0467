namespace Ivy.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Ivy.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static global::System.Drawing.Bitmap decompose_graph_03 {
            get {
                object obj = ResourceManager.GetObject("decompose_graph_03", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Add_NodeGeo_2_Grph {
            get {
                object obj = ResourceManager.GetObject("icon_Add_NodeGeo_2_Grph", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Agent_Prog {
            get {
                object obj = ResourceManager.GetObject("icon_Agent_Prog", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Agent_Rand {
            get {
                object obj = ResourceManager.GetObject("icon_Agent_Rand", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Angle_Edge_Weight {
            get {
                object obj = ResourceManager.GetObject("icon_Angle_Edge_Weight", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Area_Weight {
            get {
                object obj = ResourceManager.GetObject("icon_Area_Weight", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Color_Weight {
            get {
                object obj = ResourceManager.GetObject("icon_Color_Weight", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Crease_Graph {
            get {
                object obj = ResourceManager.GetObject("icon_Crease_Graph", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Cull_graph_list {
            get {
                object obj = ResourceManager.GetObject("icon_Cull_graph_list", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Custom_Edge_Weight {
            get {
                object obj = ResourceManager.GetObject("icon_Custom_Edge_Weight", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Custom_Flap {
            get {
                object obj = ResourceManager.GetObject("icon_Custom_Flap", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Custom_Node_Weight {
            get {
                object obj = ResourceManager.GetObject("icon_Custom_Node_Weight", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Dev_Split_Graph {
            get {
                object obj = ResourceManager.GetObject("icon_Dev_Split_Graph", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_DFS_weighted {
            get {
                object obj = ResourceManager.GetObject("icon_DFS_weighted", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Dihedral_Angle {
            get {
                object obj = ResourceManager.GetObject("icon_Dihedral_Angle", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Djikstra {
            get {
                object obj = ResourceManager.GetObject("icon_Djikstra", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Edge_Traversal {
            get {
                object obj = ResourceManager.GetObject("icon_Edge_Traversal", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Edge_Types {
            get {
                object obj = ResourceManager.GetObject("icon_Edge_Types", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Edges {
            get {
                object obj = ResourceManager.GetObject("icon_Edges", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Equality {
            get {
                object obj = ResourceManager.GetObject("icon_Equality", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Face_Center_Distance_Weight {
            get {
                object obj = ResourceManager.GetObject("icon_Face_Center_Distance_Weight", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Flat_Fab {
            get {
                object obj = ResourceManager.GetObject("icon_Flat_Fab", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_flat_fab_multi {
            get {
                object obj = ResourceManager.GetObject("icon_flat_fab_multi", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_general {
            get {
                object obj = ResourceManager.GetObject("icon_general", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Get_Innermost_Nodes {
            get {
                object obj = ResourceManager.GetObject("icon_Get_Innermost_Nodes", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Graph_Structure {
            get {
                object obj = ResourceManager.GetObject("icon_Graph_Structure", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_K_Means {
            get {
                object obj = ResourceManager.GetObject("icon_K_Means", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Kruskal {
            get {
                object obj = ResourceManager.GetObject("icon_Kruskal", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Kruskal_conc {
            get {
                object obj = ResourceManager.GetObject("icon_Kruskal_conc", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Kruskal_valence {
            get {
                object obj = ResourceManager.GetObject("icon_Kruskal_valence", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_MG_thin {
            get {
                object obj = ResourceManager.GetObject("icon_MG_thin", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_MultiRoot_Edge {
            get {
                object obj = ResourceManager.GetObject("icon_MultiRoot_Edge", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_MultiRoot_Edge_Conc {
            get {
                object obj = ResourceManager.GetObject("icon_MultiRoot_Edge_Conc", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_MultiRoot_Face {
            get {
                object obj = ResourceManager.GetObject("icon_MultiRoot_Face", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Nodes {
            get {
                object obj = ResourceManager.GetObject("icon_Nodes", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Orange_Peel {
            get {
                object obj = ResourceManager.GetObject("icon_Orange_Peel", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Part_Graph {
            get {
                object obj = ResourceManager.GetObject("icon_Part_Graph", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Prim {
            get {
                object obj = ResourceManager.GetObject("icon_Prim", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Set_Node_Geo {
            get {
                object obj = ResourceManager.GetObject("icon_Set_Node_Geo", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Set_Root {
            get {
                object obj = ResourceManager.GetObject("icon_Set_Root", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Shortest_Path {
            get {
                object obj = ResourceManager.GetObject("icon_Shortest_Path", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Simple_Flap {
            get {
                object obj = ResourceManager.GetObject("icon_Simple_Flap", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Split_Graph {
            get {
                object obj = ResourceManager.GetObject("icon_Split_Graph", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Unroll_Graph {
            get {
                object obj = ResourceManager.GetObject("icon_Unroll_Graph", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Unroll_GrViz {
            get {
                object obj = ResourceManager.GetObject("icon_Unroll_GrViz", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Visualize_Graph {
            get {
                object obj = ResourceManager.GetObject("icon_Visualize_Graph", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap icon_Weave {
            get {
                object obj = ResourceManager.GetObject("icon_Weave", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap mesh_from_graph {
            get {
                object obj = ResourceManager.GetObject("mesh_from_graph", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
        
        internal static global::System.Drawing.Bitmap mesh_to_graph {
            get {
                object obj = ResourceManager.GetObject("mesh_to_graph", resourceCulture);
                return ((global::System.Drawing.Bitmap)(obj));
            }
        }
    }
}
