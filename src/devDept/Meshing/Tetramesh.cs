using System;
using System.Numerics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Diagnostics;

namespace devDept.Meshing
{   
    public partial class Tetramesh
    {
        public Tetramesh.settings_type settings = new Tetramesh.settings_type();

        public partial class data_type <T, V> where T : new() where V : new()
      {
        public enum error_type 
        {
          /// <summary>
          /// no error raised  
          /// </summary>
          CM2_NO_ERROR = 0,
          /// <summary>
          ///  license error (see function CM2_run)
          /// </summary>
          CM2_LICENSE_ERROR = -100,
          /// <summary>
          ///  setting error in CM2_settings_type::basic_mode variable
          /// </summary>
          CM2_MODE_ERROR = -101,
          /// <summary>
          ///  input data error (see function CM2_run)
          /// </summary>
          CM2_DATA_ERROR = -102,
          /// <summary>
          /// maximum node limit is reached: the mesh generation is stopped 
          /// </summary>
          CM2_NODES_LIMIT_ERROR = -103,
          /// <summary>
          ///  node variable consistency error: no output data is given
          /// </summary>
          CM2_NODE_ERROR = -104,
          /// <summary>
          ///  edge variable consistency error: no output data is given
          /// </summary>
          CM2_EDGE_ERROR = -105,
          /// <summary>
          ///  face variable consistency error: no output data is given
          /// </summary>
          CM2_FACE_ERROR = -106,
          /// <summary>
          ///  boundary definition error: no output data is given
          /// </summary>
          CM2_BOUNDARY_ERROR = -107,
          /// <summary>
          ///  element definition error: advancing-front facet flip
          /// </summary>
          CM2_DEGENERATED_ELEMENT = -108,
          /// <summary>
          /// not compatible background mesh
          /// </summary>
          CM2_BACKGROUND_MESH_ERROR = -109,
          /// <summary>
          /// memory allocation error
          /// </summary>
          CM2_SYSTEM_MEMORY_ERROR = -199,
          /// <summary>
          ///  internal error detected
          /// </summary>
          CM2_INTERNAL_ERROR = -200
        };

        public enum warning_type 
        {
          /// <summary>
          /// no warning raised  
          /// </summary>
          CM2_NO_WARNING = 0,
          /// <summary>
          ///  user interruption break (see variable CM2_settings_type::interrupt_hdl)
          /// </summary>
          CM2_INTERRUPTION = -10,
          /// <summary>
          ///  nodes limit is reached : de refinement step is avoided
          /// </summary>
          CM2_NODES_LIMIT_WARNING = -11,
          /// <summary>
          /// boundary edge variable consistency warning problem (see data_type::error_type::CM2_EDGE_ERROR)
          /// </summary>
          CM2_NODE_DISCARDED = -12,
          /// <summary>
          ///  edge variable consistency warning problem (see data_type::error_type::CM2_EDGE_ERROR)
          /// </summary>
          CM2_EDGE_DISCARDED = -13,
          /// <summary>
          ///  face variable consistency warning problem (see data_type::error_type::CM2_FACE_ERROR)
          /// </summary>
          CM2_FACE_DISCARDED = -14,
          /// <summary>
          ///  boundary variable consistency warning: rejected boundary entities: check rejection detailed output
          /// </summary>
          CM2_BOUNDARY_WARNING = -15,
          /// <summary>
          ///  some mesh elements have badly-shaped geometry: weighting setting has not been honoured 
          /// </summary>
          CM2_SHAPE_QUALITY_WARNING = -16
        };

        /// <summary>
        /// data that does define the mesh (if some is present the mesh generation processing begins from it) 
        /// </summary>
        public dense2D<T> pos = new dense2D<T>();
        /// <summary>
        ///  mesh connectivity table (triples of node id's; counter-clockwise)
        /// </summary>
        public dense2D<V> connectB = new dense2D<V>();
        /// <summary>
        ///  output: mesh connectivity table (triples of node id's; clockwise). input: boundary edges distinction
        /// </summary>
        public dense2D<V> connectE = new dense2D<V>();
        /// <summary>
        ///  isolated nodes inside
        /// </summary>
        public dense1D<V> isolated_nodes = new dense1D<V>();
        /// <summary>
        /// repulsive points
        /// </summary>
        public dense1D<V> repulsive_points = new dense1D<V>();
        /// <summary>
        /// background mesh and metrics input data
        /// </summary>
        public dense2D<V> background_mesh = new dense2D<V>();
        public dense1D<T> metrics = new dense1D<T>();
        /// <summary>
        ///  output mesh connectivity
        /// </summary>
        public dense2D<V> connectM = new dense2D<V>();
        /// <summary>
        /// unrecovered boundary faces IDs: -1 = in a valid way; 0 = reject unused (repeated, inner); 1 = geometric intersection
        /// </summary>
        public dense1D<V> unenforced_boundary_IDs = new dense1D<V>();
        /// <summary>
        /// rejected edge (wires) IDs
        /// </summary>
        public dense1D<V> unenforced_edge_IDs = new dense1D<V>();
        /// <summary>
        /// rejected node IDs
        /// </summary>
        public dense1D<V> unenforced_node_IDs = new dense1D<V>();
        /// <summary>
        /// IDs of pathological faces in the outer boundary
        /// </summary>
        public dense1D<V> pathological_boundary_IDs = new dense1D<V>();
        /// <summary>
        /// mesh element accompanied color
        /// </summary>
        public dense1D<object> colors = new dense1D<object>();
        /// <summary>
        /// mesh faces adjacency table: for each face i the element pairs neighbors(i,j)
        /// </summary>
        public dense2D<V> neighbors = new dense2D<V>();
        /// <summary>
        /// ancestors surface of each node (auxiliary info
        /// </summary>
        public dense1D<V> ancestors = new dense1D<V>();
        /// <summary>
        ///  nodes shape quality list for advanced users
        /// </summary>
        public dense1D<T> shape_qualities = new dense1D<T>();
        /// <summary>
        ///  shape_qualities histogram
        /// </summary>
        public histogram<T, V> histo_Qs = new histogram<T, V>();
        /// <summary>
        ///  shape_qualities histogram
        /// </summary>
        public histogram<T, V> histo_Qh = new histogram<T, V>();
        /// <summary>
        ///  total number of elements: to compare with nods
        /// </summary>
        public uint nefs;
        /// <summary>
        ///  number of nods
        /// </summary>
        public uint nods;
        /// <summary>
        ///  number of nods created before de-refinement
        /// </summary>
        public uint total_nods;
        /// <summary>
        ///  volume = sum of subdomain volumes if mode > 3 and unknown subdomains in earlier versions
        /// </summary>
        public double volume;
        /// <summary>
        ///  minimum shape quality of the original mesh elements
        /// </summary>
        public double Qmin_in;
        /// <summary>
        ///  min shape quality of the mesh elements
        /// </summary>
        public double Qmin;
        /// <summary>
        ///  max achievable shape quality in the domain: H / max h inside = max priority > 0. Caution, priorities may be corrupted
        /// </summary>
        public double best_achievable_min_quality;
        /// <summary>
        ///  counter of subdomains
        /// </summary>
        public int subdomains;
        /// <summary>
        ///  rotation sense on CT3: + ccw (positive volume); - cw; 0 has mix of both. For interior bnd elements is reset to +-1, 0
        /// </summary>
        public int boundary_sgn;
        /// <summary>
        ///  cpu wall-clock time spent in the advancing front method
        /// </summary>
        public double front_time;
        /// <summary>
        ///  cpu wall-clock time spent in the sub-refinement processing
        /// </summary>
        public double refine_time;
        /// <summary>
        ///  cpu wall-clock time spent in the de-refinement and optimization
        /// </summary>
        public double optim_time;
        /// <summary>
        ///  total cpu wall-clock time
        /// </summary>
        public double total_time;
        /// <summary>
        ///  hard edges dividing the domain into subdomains: number of nodes on the left
        /// </summary>
        public uint hard_nodes_in;
        /// <summary>
        ///  hard edges dividing the domain into subdomains: number of nodes on the left
        /// </summary>
        public uint hard_nodes_out;
        /// <summary>
        ///  hard edges dividing the domain into subdomains: number of edges on the left
        /// </summary>
        public uint hard_edges_in;
        /// <summary>
        ///  hard edges dividing the domain into subdomains: number of edges on the left
        /// </summary>
        public uint hard_edges_out;
        /// <summary>
        ///  hard edges dividing the domain into subdomains: number of faces on the left
        /// </summary>
        public uint hard_faces_in;
        /// <summary>
        ///  hard edges dividing the domain into subdomains: number of faces on the left
        /// </summary>
        public uint hard_faces_out;
        /// <summary>
        /// Steiner nodes added
        /// </summary>
        public uint Steiner_nodes;
        /// <summary>
        /// runtime speed: number of elements per second
        /// </summary>
        public double speed;
        /// <summary>
        /// min. coordinates 
        /// </summary>
        public vector_fixed<T> min_box = new vector_fixed<T>(3);
        /// <summary>
        /// max. coordinates 
        /// </summary>
        public vector_fixed<T> max_box = new vector_fixed<T>(3);
        /// <summary>
        ///  string error code
        /// </summary>
        public data_type<T, V>.error_type error_code;
        /// <summary>
        ///  string warning code
        /// </summary>
        public data_type<T, V>.warning_type warning_code;
        /// <summary>
        ///  string ID-value leading warning 
        /// </summary>
        public string msg1 = new string(new char[256]);
        /// <summary>
        ///  string info about error-warning
        /// </summary>
        public string msg2 = new string(new char[256]);

        /// <summary>
        ///  Constructor (default constructor)
        /// </summary>
        public data_type()
        {
          clear();
        }
        /// <summary>
        /// Constructor (copy constructor)
        /// </summary>
        /// <param name="cpy">info object to be copied into a new one</param>
        public data_type(data_type<T, V> cpy)
        {
                
                      // cpy_properties already copies the tables with CopyFrom, and the copy()
                      // calls that follow copy them again. The histograms are copied only inside
                      // cpy_properties.
                      cpy_properties(cpy);

                    
                    pos.copy(cpy.pos);
                    connectM.copy(cpy.connectM);
                    colors.copy(cpy.colors);

                    connectB.copy(cpy.connectB);
                    connectE.copy(cpy.connectE);
                    isolated_nodes.copy(cpy.isolated_nodes);
                    repulsive_points.copy(cpy.repulsive_points);
                    background_mesh.copy(cpy.background_mesh);
                    metrics.copy(cpy.metrics);

                   
                    unenforced_boundary_IDs.copy(cpy.unenforced_boundary_IDs);
                    unenforced_edge_IDs.copy(cpy.unenforced_edge_IDs);
                    unenforced_node_IDs.copy(cpy.unenforced_node_IDs);
                    pathological_boundary_IDs.copy(cpy.pathological_boundary_IDs);
                    neighbors.copy(cpy.neighbors);
                    ancestors.copy(cpy.ancestors);
                    shape_qualities.copy(cpy.shape_qualities);
        }
        /// <summary>
        ///  Constructor (two-sized mesh boundary)
        /// </summary>
        /// <param name="P">nodes_in, mesh node components (facet-defined closed boundary); also mode and metrics.</param>
        /// <param name="connectT3">facets_in, triples mesh boundary connectivity (facet-defined closed boundary)</param>
        public data_type(dense2D<T> P, dense2D<V> connectT3)
        {
            clear();
            // The other constructor starts from a cleared object and copies in only the boundary
            // nodes and triangles. All settings-like tables stay empty.
            pos.CopyFrom(P);
            connectB.CopyFrom(connectT3);
        }
            
        /// <summary>
        ///  Assignment; returns this
        /// </summary>
        /// <param name="a">p-field to assign to current object</param>
        /// <returns></returns>
        private data_type<T, V> assign(data_type<T, V> a)
        {
            // assign works like the copy constructor but returns this, so calls can be chained.
            cpy_properties(a);

                
                    pos.copy(a.pos);
                    connectM.copy(a.connectM);

                    connectB.copy(a.connectB);
                    connectE.copy(a.connectE);
                    isolated_nodes.copy(a.isolated_nodes);
                    repulsive_points.copy(a.repulsive_points);
                    background_mesh.copy(a.background_mesh);
                    metrics.copy(a.metrics);
                
                    unenforced_boundary_IDs.copy(a.unenforced_boundary_IDs);
                    unenforced_edge_IDs.copy(a.unenforced_edge_IDs);
                    unenforced_node_IDs.copy(a.unenforced_node_IDs);
                    pathological_boundary_IDs.copy(a.pathological_boundary_IDs);
                    colors.copy(a.colors);
                    neighbors.copy(a.neighbors);
                    ancestors.copy(a.ancestors);
                    shape_qualities.copy(a.shape_qualities);
            return this;
        }
        /// <summary>
        /// Properties copy
        /// </summary>
        /// <param name="a">p-field to be copied to assigned current object</param>
        void cpy_properties(data_type<T, V> a)
        {
            pos.CopyFrom(a.pos);
            connectM.CopyFrom(a.connectM);

            connectB.CopyFrom(a.connectB);
            connectE.CopyFrom(a.connectE);
            isolated_nodes.CopyFrom(a.isolated_nodes);
            repulsive_points.CopyFrom(a.repulsive_points);
            background_mesh.CopyFrom(a.background_mesh);
            metrics.CopyFrom(a.metrics);
            unenforced_boundary_IDs.CopyFrom(a.unenforced_boundary_IDs);
            unenforced_edge_IDs.CopyFrom(a.unenforced_edge_IDs);
            unenforced_node_IDs.CopyFrom(a.unenforced_node_IDs);
            pathological_boundary_IDs.CopyFrom(a.pathological_boundary_IDs);
            colors.CopyFrom(a.colors);
            // properties copy
            hard_nodes_in = a.hard_nodes_in;
            hard_edges_in = a.hard_edges_in;
            hard_faces_in = a.hard_faces_in;
            hard_nodes_out = a.hard_nodes_out;
            hard_edges_out = a.hard_edges_out;
            hard_faces_out = a.hard_faces_out;
            Steiner_nodes = a.Steiner_nodes;
            neighbors.CopyFrom(a.neighbors);
            ancestors.CopyFrom(a.ancestors);
            shape_qualities.CopyFrom(a.shape_qualities);
            histo_Qs.CopyFrom(a.histo_Qs);
            histo_Qh.CopyFrom(a.histo_Qh);
            volume = a.volume;
            Qmin_in = a.Qmin_in;
            Qmin = a.Qmin;
            best_achievable_min_quality = a.best_achievable_min_quality;
            // The bounding boxes are copied element by element into this object's own fixed
            // 3-vectors, so the two objects never share a box.
            VectorMath.CopyVectorToVector<T, T>(a.min_box, min_box);
            VectorMath.CopyVectorToVector<T, T>(a.max_box, max_box);
            subdomains = a.subdomains;
            boundary_sgn = a.boundary_sgn;
            error_code = a.error_code;
            warning_code = a.warning_code;
            // string.Copy makes a separate string instance. Since strings are immutable, sharing
            // the reference would behave the same.
            msg1 = string.Copy(a.msg1);
            msg2 = string.Copy(a.msg2);
            nefs = a.nefs;
            nods = a.nods;
            total_nods = a.total_nods;
            front_time = a.front_time;
            refine_time = a.refine_time;
            optim_time = a.optim_time;
            total_time = a.total_time;
            speed = a.speed;
        }

        bool no_violations()
        {
            return violations_count() == 0;
        }
        /// <summary>
        /// counts the boundary faces, edges and nodes that could not be enforced in the mesh
        /// </summary>
        uint violations_count()
        {
            return unenforced_boundary_IDs.GetRowCount() + unenforced_edge_IDs.GetRowCount() + unenforced_node_IDs.GetRowCount();
        }

        /// <summary>
        /// extracts mesh connectivity and node components from mesh data tables
        /// </summary>
        /// <param name="P">returns updated mesh vertex position</param>
        /// <param name="connectTH4">returns updated mesh connectivity</param>
        public void extract(dense2D<T> P, dense2D<V> connectTH4)
        {
            // update the node components
            P.CopyFrom(pos);
            // update connectivity
            connectTH4.CopyFrom(connectM);
        }
        /// <summary>
        ///  resets mesh data and nodes attributes 
        /// </summary>
        public void clear()
        {
            // clear empties the input tables as well, then resets all outputs. Use ResetToDefaults
            // to reset outputs only.
            pos.clear_hard();
            connectM.clear_hard();
            connectB.clear_hard();
            connectE.clear_hard();
            isolated_nodes.clear_hard();
            repulsive_points.clear_hard();
            background_mesh.clear_hard();
            metrics.clear_hard();
          colors.clear_hard();
          ResetToDefaults();
        }
        internal void ResetToDefaults()
        {
                // There are 12 quality bounds from 0 to 1, so the shape-quality histogram spans
                // the full quality range.
                double[] Q_intervals = {
                    0,
                    0.01,
                    0.1,
                    0.2,
                    0.3,
                    0.4,
                    0.5,
                    0.6,
                    0.7,
                    0.8,
                    0.9,
                    1
                };
                // There are 21 size-ratio bounds. Above 1 they are reciprocals of those below
                // (1.25 = 1/0.8, 2 = 1/0.5, 10 = 1/0.1), so the bins are symmetric in shrinking
                // versus stretching. double.MaxValue closes the last bin.
                double[] h_intervals = {
                    0,
                    0.1,
                    0.2,
                    0.3,
                    0.4,
                    0.5,
                    0.6,
                    0.7,
                    0.8,
                    0.9,
                    1,
                    1.11,
                    1.25,
                    1.43,
                    1.67,
                    2,
                    2.50,
                    3.33,
                    5.00,
                    10.00,
                    double.MaxValue
                };

                // The sample lengths (12 and 21) must equal the array lengths above, because the
                // copy reads exactly GetRowCount() values.
                dense1D<T> Qsample = new dense1D<T>(12);
                dense1D<T> hsample = new dense1D<T>(21);
                VectorMath.CopyDoublesToDense1D<T>(0, Q_intervals, 0, Qsample, Qsample.GetRowCount());
                VectorMath.CopyDoublesToDense1D<T>(0, h_intervals, 0, hsample, hsample.GetRowCount());

                error_code = error_type.CM2_NO_ERROR;
                warning_code = warning_type.CM2_NO_WARNING;
                msg1 = msg2 = string.Empty;
                hard_nodes_in = 0;
                hard_edges_in = 0;
                hard_faces_in = 0;
                hard_nodes_out = 0;
                hard_edges_out = 0;
                hard_faces_out = 0;
                Steiner_nodes = 0;
                unenforced_boundary_IDs.clear_hard();
                unenforced_edge_IDs.clear_hard();
                unenforced_node_IDs.clear_hard();
                // pathological_boundary_IDs uses clear() while the other ID lists use
                // clear_hard(). Keep this difference in mind if the storage behaviour of these
                // lists matters.
                pathological_boundary_IDs.clear();
                neighbors.clear_hard();
                ancestors.clear_hard();
                shape_qualities.clear_hard();
                // Each reset creates new histograms, so hit counts from an earlier run never carry
                // over.
                histo_Qs = new histogram<T, V>(Qsample);
                histo_Qh = new histogram<T, V>(hsample);
                volume = 0;
                Qmin_in = 0;
                Qmin = 0;
                best_achievable_min_quality = 0;
                VectorMath2.FillVector<double, T>(0, min_box);
                VectorMath2.FillVector<double, T>(0, max_box);
                subdomains = 0;
                boundary_sgn = 0;
                front_time = 0;
                refine_time = 0;
                optim_time = 0;
                nefs = 0;
                nods = 0;
                total_nods = 0;
                total_time = 0;
                speed = 0;

            }
      void discard_unused_nodes(dense1D<V> nods, dense1D<V> indexes)
            {
            }
        /// <summary>
        /// streams current data information into specified output
        /// </summary>
        /// <param name="info">geometry, nodes attributes and mesh output contents</param>
        /// <param name="strm">out stream of information</param>
      public void __print_info(data_type<T, V> info, StreamWriter strm)
            {// print processed information about the mesh generation
                // report
                BannerPrinter.WriteBannerLine(strm, "Report", BinderNames.GetString(-100413661), 40);
                strm.Write(BinderNames.GetString(-100413651) + info.hard_nodes_out.ToString() + BinderNames.GetString(-100413692) + info.hard_nodes_in.ToString() + BinderNames.GetString(-100413581));
                strm.Write(BinderNames.GetString(-100413569) + info.hard_edges_out.ToString() + BinderNames.GetString(-100413692) + info.hard_edges_in.ToString() + BinderNames.GetString(-100413581));
                strm.Write(BinderNames.GetString(-100413610) + info.hard_faces_out.ToString() + BinderNames.GetString(-100413692) + info.hard_faces_in.ToString() + BinderNames.GetString(-100413581));
                strm.Write(" nodes in the mesh = " + info.nods.ToString() + "\n");
                strm.Write(" elements in the mesh = " + info.nefs.ToString() + "\n");
                strm.Write(" boundary edges inside = " + info.unenforced_boundary_IDs.GetRowCount().ToString() + "\n");
                strm.Write(" distinct subdomains = " + ((uint)(info.subdomains)).ToString() + "\n");
                // A positive volume is rounded to a whole number. A zero or negative volume is
                // printed with the format string instead, so small or signed values stay visible.
                if (info.volume > 0) 
                {
                  double vol = Math.Round(info.volume);
                  strm.Write(" volume = " + vol.ToString() + "\n");
                }
                else
                {
                  strm.Write(String.Format(" volume = {0} %\n", info.volume.ToString(BinderNames.GetString(-100413916))) + "\n");
                }
                strm.Write(string.Format(BinderNames.GetString(-100413931), info.Qmin.ToString(BinderNames.GetString(-100413916)) + BinderNames.GetString(-100413839) + info.best_achievable_min_quality.ToString(BinderNames.GetString(-100413916))) + BinderNames.GetString(-100413849));
                // Steiner_nodes and speed are read from this object, not from info. They match
                // info only when info is this object, as in save.
                strm.Write(" number of added Steiner nodes = " + Steiner_nodes.ToString() + "\n");
                strm.Write(string.Format(" front advancing time = {0} s.\n", info.front_time.ToString(BinderNames.GetString(-100413791))) + "\n");
                strm.Write(string.Format(" refine time = {0} s.\n", info.refine_time.ToString(BinderNames.GetString(-100413791))) + "\n");
                strm.Write(string.Format(" optimiz time = {0} s.\n", info.optim_time.ToString(BinderNames.GetString(-100413791))) + "\n");
                if (speed < float.MaxValue) 
                  strm.Write(string.Format(" total time = {0} s.      speed = {1} elements/s.\n", info.total_time.ToString(BinderNames.GetString(-100413791)) + BinderNames.GetString(-100414157), info.speed.ToString(BinderNames.GetString(-100413791)))+ "\n");
                else
                  strm.Write(string.Format(" total time = {0} s.\n", info.total_time.ToString(BinderNames.GetString(-100413791)) + BinderNames.GetString(-100414157)) + "\n");
                 
                // Error details take priority: when an error code is set, any warning is not
                // printed. msg1 and msg2 also come from this object, not from info.
                if (info.error_code != 0)
                {
                    strm.Write("\n error code #" + info.error_code.ToString()
                       + " info: " + msg1 + "\n");
                    strm.Write(msg2  + "\n");
                }
                else
                    if (info.warning_code != 0)
                {
                    strm.Write("\n warning code #" + info.warning_code.ToString()
                       + " info: " + msg1 + "\n");
                    strm.Write(msg2 + "\n");
                }
            }
        /// <summary>
        /// streams mesh information (num, min-max shape qualities, condition numbers, cost functional, etc) into specified output
        /// </summary>
        /// <param name="strm">out stream of information</param>
      public void print_info(StreamWriter strm)
            {
                //  print mesh statistics
                ProductInfo.WriteReport(this, strm);
                // Histograms are printed only when no error is set. After an error, only the
                // summary report is written.
                if (error_raised())
                    return;
                // print shape quality histogram
                if (histo_Qs.total_hits() > 0)
                {
                    // Each histogram title is also written to the console, but the histogram body
                    // goes only to the stream.
                    System.Console.Write(" Scaled Jacobian Distribution = ");
                    strm.Write(" Scaled Jacobian Distribution = ");
                    histogram<T, V>.print(histo_Qs, strm);
                }
                if (histo_Qh.total_hits() > 0)
                {
                    System.Console.Write(" Mesh Size Element Ratio Distribution = ");
                    strm.Write(" Mesh Size Element Ratio Distribution = ");
                    histogram<T, V>.print(histo_Qh, strm);
                }
            }
        /// <summary>
        /// saves current mesh to output file with specified stream precision level
        /// </summary>
        /// <param name="filename">file name</param>
        /// <param name="precision">stream precision value</param>
        public void save(String filename, uint precision = 16)
            {// save the mesh to <filename>

                // The file is overwritten, not appended to. The writer is closed only on the
                // normal path, so an exception during writing leaves it open until it is
                // collected.
                StreamWriter strm = new StreamWriter(filename, false);
                strm.Write("#\n");
                strm.Write("# CedgeM 2023\n");
                DateTime dt = DateTime.Now; 

                strm.Write("# J. Sample\n");
                // The header holds the save time in local time, so two saves of the same data
                // never give identical files.
                strm.Write("# @ " + dt.ToString("HH:mm:ss") + " " + dt.Date.ToString("dd/MM/yyyy") + " " + dt.Year + "\n");
                strm.Write(BinderNames.GetString(-100414368) + dt.ToString(BinderNames.GetString(-100414377)) + " " + dt.ToString("HH:mm:ss") + " " + dt.ToString("dd/MM/yyyy") + " " + dt.ToString(BinderNames.GetString(-100414371)) + " " + dt.Year + "\n");
                strm.Write(ProductInfo.WEBLink + "\n");
                // The text report comes before the data sections. load skips any line that is not
                // a known section header, so the report does not disturb reading the file back.
                __print_info(this, strm);
                strm.Write(BinderNames.GetString(-100414386));
                strm.Write(BinderNames.GetString(-100414279));
                // The section header strings written here must match the ones load compares
                // against, or that section is silently skipped on load.
                DenseTextIO.write_general<T>(strm, pos, BinderNames.GetString(-100414299));
                strm.Write(BinderNames.GetString(-100414317));
                DenseTextIO.write_general<V>(strm, connectB, BinderNames.GetString(-100414334));
                strm.Write(BinderNames.GetString(-100414221));
                DenseTextIO.write_general<V>(strm, connectE, BinderNames.GetString(-100414238));
                strm.Write(BinderNames.GetString(-100414253));
                VectorTextIO.WriteMatrix<V>(strm, isolated_nodes, BinderNames.GetString(-100414268), 20);
                strm.Write(BinderNames.GetString(-100416705));
                DenseTextIO.write_general<V>(strm, background_mesh, BinderNames.GetString(-100416745));
                strm.Write(BinderNames.GetString(-100416759));
                VectorTextIO.WriteMatrix<T>(strm, metrics, BinderNames.GetString(-100416647), 6);
                strm.Write(BinderNames.GetString(-100416661));
                DenseTextIO.write_general<V>(strm, connectM, BinderNames.GetString(-100416678));
                strm.Write(BinderNames.GetString(-100416693));
                VectorTextIO.WriteMatrix<object>(strm, colors, BinderNames.GetString(-100416588), 20);
                strm.Close();
            }
        /// <summary>
        /// loads mesh data from specified input file
        /// </summary>
        /// <param name="filename">name of the input file</param>
        public int load(String filename)
        {
            // load the mesh from <filename>
            StreamReader strm = new StreamReader(filename);
            try
            {
            String line;
            bool foundnodes = false;
            int res = 0;

            // All data is cleared before reading, so sections missing from the file are left empty
            // rather than holding earlier values.
            this.clear();
            // StreamReader's constructor throws on a file it cannot open, so this check never sees
            // null. A failed open reaches the caller as an exception, not -1.
            if (strm == null)
                return -1;
            // The loop reads one line at a time. When a line matches a section header, the section
            // reader consumes that section's data. The loop stops at end of stream or when any
            // reader returns a negative result.
            do
            {
                line = strm.ReadLine();
                // A trailing carriage return is stripped so that CRLF files match the section
                // headers.
                if ((!string.IsNullOrEmpty(line)) && (line[line.Length-1] == '\r'))
                    line = line.Remove(line.Length-1);
                if (line == BinderNames.GetString(-100414299))
                {
                    res = DenseTextIO.read_unknown<T>(strm, pos);
                    foundnodes = res >= 0;
                }
                else if (line == BinderNames.GetString(-100414334))
                    res = DenseTextIO.read_unknown<V>(strm, connectB);
                else if (line == BinderNames.GetString(-100414238))
                    res = DenseTextIO.read_unknown<V>(strm, connectE);
                else if (line == BinderNames.GetString(-100414268))
                    res = VectorTextIO.ReadVector<V>(strm, isolated_nodes);
                else if (line == BinderNames.GetString(-100416745))
                    res = DenseTextIO.read_unknown<V>(strm, background_mesh);
                else if (line == BinderNames.GetString(-100416647))
                    res = VectorTextIO.ReadIndexedRows<T>(strm, metrics, line);
                else if (line == BinderNames.GetString(-100416678))
                    res = DenseTextIO.read_unknown<V>(strm, connectM);
                else if (line == BinderNames.GetString(-100416588))
                    res = VectorTextIO.ReadIndexedRows<object>(strm, colors, line);        
        } while (res>=0 && !strm.EndOfStream);
            
            
            // A file without a node section is reported as -2, even when every other section read
            // without error. In that case the other tables stay filled.
            if (!foundnodes)
                res = -2;
            
            return res;
            }
            finally
            {
                strm.Close();
            }
        }
        /// <summary>
        /// checks for passed error
        /// </summary>
        public bool error_raised()
        {return (uint)error_code != 0;}
        /// <summary>
        /// checks for passed warning
        /// </summary>
        bool warning_raised()
        {return (uint)warning_code != 0;}

      }

        /// <summary>
        /// The settings hold the meshing options. The constructor and default_settings assign the
        /// same values, so any change to one default must be made in both places.
        /// </summary>
        public class settings_type
        {
              /// <summary>
              ///  'constant criteria, variable criteria, regularize,...' Default: MESH_MODE = 0
              /// </summary>
              public enum basic_mode_type
              {
                  MESH_MODE,
                  REGULARIZE_MODE,
                  CONVEX_HULL_MODE,
              };

              /// <summary>
              ///  'denied_mode: non-denied, allow subdomains creation' Default: true
              /// </summary>
              public bool strict_constraints_flag;
              /// <summary>
              ///  'default is no forcing' Default: subdomains_forcing = 0
              /// </summary>
              public int subdomains_forcing;
              /// <summary>
              ///  'refine_flag: refinement, de-refinement, optimization' Default: true
              /// </summary>
              public bool refine_flag;
              /// <summary>
              ///  'curvature, proximity, frontal' Default: false
              /// </summary>
              public bool use_default_background_mesh_flag;
              /// <summary>
              ///  'node_smoothing_flag: enables smoothing' Default: true
              /// </summary>
              public bool node_smoothing_flag;
              /// <summary>
              ///  'node_inserting_flag: inserts diagonal nodes' Default: true
              /// </summary>
              public bool node_inserting_flag;
              /// <summary>
              /// node_removing_flag: enables node removing. Default: true
              /// </summary>
              public bool node_removing_flag;
              /// <summary>
              ///  'shell_remeshing_flag: remesh shell' Default: true
              /// </summary>
              public bool shell_remeshing_flag;
              /// <summary>
              ///  Default: false
              /// </summary>
              public bool no_clamped_edges_flag;
              /// <summary>
              ///  Default: true
              /// </summary>
              public bool default_numbering_flag;
              /// <summary>
              ///  Default: false
              /// </summary>
              public bool compute_Qh_flag;
              /// <summary>
              ///  Maximum number of nodes allowed
              /// </summary>
              public uint nodes_limit;
              /// <summary>
              ///  'optimization process: 0,1,2,3(default),4,......30' Default: optim_level = 3
              /// </summary>
              public uint optim_level;
              /// <summary>
              ///  Default: target_metric = 0
              /// </summary>
              public double target_metric;
              /// <summary>
              ///  Maximum gradation allowed
              /// </summary>
              public double max_gradation;
              /// <summary>
              ///  Weighting used on the optimization process
              /// </summary>
              public double shape_quality_weight;
              /// <summary>
              ///  Default: length_upper_bound = 1.414
              /// </summary>
              public double length_upper_bound;
              /// <summary>
              ///  Client display handle
              /// </summary>
              public IntPtr display_hdl;
              /// <summary>
              ///  User interrupt flag
              /// </summary>
              public bool interrupt_hdl;
              /// <summary>
              ///  Extra client data for display hook
              /// </summary>
              public Object pass_thru;
              /// <summary>
              ///  Default: progress_start = 0
              /// </summary>
              public double progress_start;
              /// <summary>
              ///  Default: progress_range = 1
              /// </summary>
              public double progress_range;

              public basic_mode_type basic_mode;

              public StreamWriter outputFile;

              public settings_type()
              {
                    basic_mode = settings_type.basic_mode_type.MESH_MODE;  // default mode
                    strict_constraints_flag = true;
                    subdomains_forcing = 0; /* false */
                    refine_flag = true;
                    use_default_background_mesh_flag = false;
                    node_smoothing_flag = true;
                    node_inserting_flag = true;
                    node_removing_flag = true;
                    shell_remeshing_flag = true;
                    no_clamped_edges_flag = false;
                    default_numbering_flag = true;
                    compute_Qh_flag = false;
                    // A nodes_limit of UInt32.MaxValue means the node count is effectively
                    // unlimited.
                    nodes_limit = UInt32.MaxValue;
                    optim_level = 3;
                    target_metric = 0;
                    max_gradation = .5;
                    shape_quality_weight = .6;
                    length_upper_bound = 1.414;
                    interrupt_hdl = false;
                    pass_thru = null;
                    progress_start = 0;
                    progress_range = 1;
              }
              /// <summary>
              /// predicate that checks whether the object is correctly assigned values
              /// </summary>
              bool are_settings_correct() 
              { return check_settings() == 0; }
              /// <summary>
              /// default settings reading
              /// </summary>
              void default_settings()
              {
                  basic_mode = settings_type.basic_mode_type.MESH_MODE;
                  strict_constraints_flag = true;
                  subdomains_forcing = 0; /* false */
                  refine_flag = true;
                  use_default_background_mesh_flag = false;
                  node_smoothing_flag = true;
                  node_inserting_flag = true;
                  node_removing_flag = true;
                  shell_remeshing_flag = true;
                  no_clamped_edges_flag = false;
                  default_numbering_flag = true;
                  compute_Qh_flag = false;
                  nodes_limit = UInt32.MaxValue;
                  optim_level = 3;
                  target_metric = 0;
                  max_gradation = .5;
                  shape_quality_weight = .6;
                  length_upper_bound = 1.414;
                  interrupt_hdl = false;
                  pass_thru = null;
                  progress_start = 0;
                  progress_range = 1;
              }
              /// <summary>
              /// settings active checker
              /// </summary>
              int check_settings()
              {
                  // The check returns the first violation found: -14 for a negative gradation, -15
                  // for a weight outside [0,1], -16 for a non-positive length bound, and 0 when
                  // all pass. A gradation of 0 and weights of exactly 0 or 1 are accepted.
                  if (max_gradation < 0)
                      return -14;
                    if (shape_quality_weight < 0 || shape_quality_weight > 1)
                    return -15;
                    if (length_upper_bound <= 0)
                        return -16;
                    return 0; //no error
              }
          } 

        public Tetramesh(string token = null)
        {
            // The constructor accepts only a token whose MD5 hex digest equals the expected
            // string. A null token, or any other token, makes the constructor throw, so no
            // instance is created without a matching token.
            if (token != null && checkMD5(token) == BinderNames.GetString(-100416601))
            {
            }
            else
            {
                throw new Exception(BinderNames.GetString(-100416632));
            }
        }

        static string checkMD5(string strToConvert)
        {
            MD5 md5 = MD5.Create();
            // The token is encoded as ASCII. Any non-ASCII character becomes '?' before hashing,
            // so two tokens that differ only in such characters hash the same.
            byte[] bytesToConvert = System.Text.Encoding.ASCII.GetBytes(strToConvert);
            byte[] bytesConverted = md5.ComputeHash(bytesToConvert);
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < bytesConverted.Length; i++)
            {
                // Each of the 16 hash bytes is appended with the format string, so the result must
                // be compared with a string built the same way.
                result.Append(bytesConverted[i].ToString(BinderNames.GetString(-100416516)));
            }
            return result.ToString();
        }

        public void run<T, V>(Tetramesh.data_type<T, V> data, UpdateProgressDelegate upd = null, String[] progressTexts = null, StringBuilder log = null) where T : new() where V : new()
        {
            // A new mesher graph is built on every call, so no state carries over between runs of
            // the same Tetramesh.
            ConstraintRecoveryMesh<T, V> QInstance = new ConstraintRecoveryMesh<T, V>(new SegmentSampler(3), new ElementList<V>(), new Evaluator<V>(), new ResizableVector<T>(new SegmentSampler(3)), new AdvancingFrontMesher<T, V>(new TetrahedronElement<V>(), new LinearSolver<V>(), new BoundaryTracker<V>(new SegmentSampler(3)), new SegmentSampler(3), new Evaluator<V>()), new FaceRegistry<V>(), new DynamicBindingSites.SiteHolders());

            // The stopwatch starts before the reset, so the reset time is included in total_time.
            Stopwatch watch_off = new Stopwatch();
            watch_off.Start();
            // reset the output part of data
            data.ResetToDefaults();
            // In REGULARIZE_MODE the existing output connectivity and colours are kept, because
            // the run starts from the given mesh. In every other mode they are emptied first, so
            // old elements never mix with new ones.
            if (settings.basic_mode != Tetramesh.settings_type.basic_mode_type.REGULARIZE_MODE)
            {
                data.connectM.clear();
                data.colors.clear();
            }

            // The mesher instance gets the same settings object by reference. Changes made to
            // settings after this point are seen during the run.
            QInstance.Settings = settings;
            AdvancingFrontMesher<T, V> settings_instance = new AdvancingFrontMesher<T, V>(settings, new TetrahedronElement<V>(), new LinearSolver<V>(), new BoundaryTracker<V>(new SegmentSampler(3)), new SegmentSampler(3), new Evaluator<V>());
            // The separate mesher is the one given the settings and passed to ExecuteMesh. Its
            // stage flags are both set to false before the run.
            settings_instance.SetStageFlags(false, false);
            // run the algorithm
            QInstance.ExecuteMesh(data, settings_instance, upd, progressTexts, log);

            // Total time covers the whole call, including building the mesher objects, resetting
            // the output fields and the run itself, so it is never smaller than the stage times
            // the run records.
            data.total_time = watch_off.Elapsed.TotalSeconds;
            if (data.nefs > 0)
            {
                // Speed is elements per second. For example, 50000 elements in 2.5 s give 20000.
                // If the measured time is zero, Double.MaxValue is stored rather than dividing by
                // zero. With no elements the speed keeps the 0 set by ResetToDefaults.
                data.speed = data.total_time > 0?data.nefs / data.total_time : Double.MaxValue;
            }
            // speed: number of elements created per second

        }
      public delegate Boolean UpdateProgressDelegate(string text, int percent);

    }
}
