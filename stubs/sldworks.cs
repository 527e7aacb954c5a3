// Stand-in for the SolidWorks API (SolidWorks.Interop.sldworks): a CAD system is not rebuilt here.
// It has only the members that Benchmark.cs calls, and does plain work of its own on a stand-in model
// file (README.md): a header line, then "configuration <name>", "body <name>" and "study <name>" lines.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using SolidWorks.Interop.cosworks;
using SolidWorks.Interop.swconst;

namespace SolidWorks.Interop.sldworks
{
    public class SldWorks
    {
        private readonly Process application;
        private readonly Dictionary<int, bool> toggles = new Dictionary<int, bool>();
        private readonly Dictionary<int, int> integerValues = new Dictionary<int, int>();
        private readonly HashSet<int> hiddenToolbars = new HashSet<int>();
        private readonly List<ModelDoc2> documents = new List<ModelDoc2>();
        private bool simulationLoaded;
        internal ModelDoc2 activeDoc;

        // Starts the application process, which Initialize and Deinitialize find by its name.
        public SldWorks()
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(Path.GetDirectoryName(typeof(SldWorks).Assembly.Location), "sldworks"));
            start.UseShellExecute = false;
            start.RedirectStandardInput = true;
            application = Process.Start(start);
        }

        public bool UserControl { get; set; }
        public bool EnableFileMenu { get; set; }
        public bool Visible { get; set; }
        public bool EnableBackgroundProcessing { get; set; }
        public int FrameState { get; set; }
        public int FrameLeft { get; set; }
        public int FrameWidth { get; set; } = 800;
        public int FrameHeight { get; set; } = 600;

        // The stand-in's window has no status bar and shows no tooltips.
        public void DisplayStatusBar(bool show)
        {
        }

        public void HideBubbleTooltip()
        {
        }

        public void SetUserPreferenceToggle(int preference, bool value)
        {
            toggles[preference] = value;
        }

        public void SetUserPreferenceIntegerValue(int preference, int value)
        {
            integerValues[preference] = value;
        }

        public bool GetToolbarVisibility(int toolbar)
        {
            return !hiddenToolbars.Contains(toolbar);
        }

        public void SetToolbarVisibility(int toolbar, bool visible)
        {
            if (visible)
                hiddenToolbars.Remove(toolbar);
            else
                hiddenToolbars.Add(toolbar);
        }

        // Opens a model file as the type given; a missing file sets a file-not-found error.
        public ModelDoc2 OpenDoc6(string fileName, int type, int options, string configuration, ref int errors, ref int warnings)
        {
            if (!File.Exists(fileName))
            {
                errors = (int)swFileLoadError_e.swFileNotFoundError;
                return null;
            }
            // Options and the configuration argument are ignored here: the document takes the
            // first configuration line of its file, whereas SolidWorks opens the configuration
            // that is named.
            ModelDoc2 doc = type == (int)swDocumentTypes_e.swDocPART ? new PartDoc(fileName, FrameWidth, FrameHeight) : new ModelDoc2(fileName, FrameWidth, FrameHeight);
            documents.Add(doc);
            return doc;
        }

        public ModelDoc2 IActivateDoc3(string name, bool silent, ref int errors)
        {
            activeDoc = documents.FirstOrDefault(d => string.Equals(Path.GetFileName(d.path), name, StringComparison.OrdinalIgnoreCase));
            return activeDoc;
        }

        public void CloseAllDocuments(bool includeUnsaved)
        {
            foreach (ModelDoc2 doc in documents)
                doc.frame.Dispose();
            documents.Clear();
            activeDoc = null;
        }

        // Ends the application process and waits until it is gone.
        public void ExitApp()
        {
            application.StandardInput.Close();
            application.WaitForExit();
        }

        // The simulation add-in is there only when its file is.
        public int LoadAddIn(string fileName)
        {
            simulationLoaded = File.Exists(fileName);
            return simulationLoaded ? 0 : 1;
        }

        public CwAddincallback GetAddInObject(string name)
        {
            return simulationLoaded ? new CwAddincallback(this) : null;
        }
    }

    public class ModelDoc2
    {
        internal readonly string path;
        internal readonly Bitmap frame;
        internal string configuration;
        internal List<Body2> bodies;
        internal List<string> studies;
        internal readonly List<Feature> features = new List<Feature>();
        internal readonly List<object> selection = new List<object>();

        internal ModelDoc2(string fileName, int width, int height)
        {
            path = fileName;
            frame = new Bitmap(width, height);
            string[] lines = Read();
            configuration = Values(lines, "configuration").FirstOrDefault();
            bodies = Values(lines, "body").Select(name => new Body2(name)).ToList();
            studies = Values(lines, "study").ToList();
            IActiveView = new ModelView(this);
            Extension = new ModelDocExtension(this);
            SelectionManager = new SelectionMgr();
            FeatureManager = new FeatureManager(this);
        }

        public ModelView IActiveView { get; }
        public ModelDocExtension Extension { get; }
        public SelectionMgr SelectionManager { get; }
        public FeatureManager FeatureManager { get; }

        internal string[] Read()
        {
            return File.ReadAllLines(path);
        }

        internal static IEnumerable<string> Values(string[] lines, string keyword)
        {
            return lines.Where(line => line.StartsWith(keyword + " ")).Select(line => line.Substring(keyword.Length + 1));
        }

        // The frame image is a blank placeholder, drawn anew on each view change.
        internal void Redraw()
        {
            using (Graphics g = Graphics.FromImage(frame))
            {
                g.Clear(Color.White);
            }
        }

        // The stand-in has no FeatureManager tree to size.
        public void SetFeatureManagerWidth(int width)
        {
        }

        public void GraphicsRedraw2()
        {
            Redraw();
        }

        public void ShowNamedView2(string name, int view)
        {
            Redraw();
        }

        public void ViewZoomtofit2()
        {
            Redraw();
        }

        public bool SaveBMP(string fileName, int width, int height)
        {
            // The width and height arguments are ignored in this stub, which saves the blank frame
            // at the size fixed when the document opened, whereas SolidWorks saves an image of the
            // current view.
            frame.Save(fileName, ImageFormat.Bmp);
            return true;
        }

        // Rebuilds the bodies from the model file.
        public bool ForceRebuild3(bool topOnly)
        {
            bodies = Values(Read(), "body").Select(name => new Body2(name)).ToList();
            features.Clear();
            Redraw();
            return true;
        }

        // Deletes the selected features; a combine feature gives its bodies back.
        public void EditDelete()
        {
            foreach (Feature feature in selection.OfType<Feature>())
            {
                features.Remove(feature);
                bodies.Remove(feature.result);
                bodies.AddRange(feature.bodies);
            }
            selection.Clear();
            Redraw();
        }

        // Writes a copy of the model; the open document keeps its path.
        public int SaveAs3(string fileName, int version, int options)
        {
            // Whatever extension fileName has, this stub writes the model file's lines unchanged,
            // ignores version and options and always returns 0, whereas SolidWorks exports to the
            // format the extension names.
            File.WriteAllLines(fileName, Read());
            return 0;
        }
    }

    public class PartDoc : ModelDoc2
    {
        internal PartDoc(string fileName, int width, int height) : base(fileName, width, height)
        {
        }

        // Null when the part has no solid bodies.
        public object[] GetBodies(int type)
        {
            return bodies.Count == 0 ? null : bodies.ToArray<object>();
        }
    }

    public class ModelView
    {
        private readonly ModelDoc2 doc;
        private int displayMode;

        internal ModelView(ModelDoc2 doc)
        {
            this.doc = doc;
        }

        public int FrameState { get; set; }
        public int HlrQuality { get; set; }
        public bool VisibilityViewTools { get; set; }

        public int DisplayMode
        {
            get { return displayMode; }
            set { displayMode = value; doc.Redraw(); }
        }

        /// <summary>
        /// In this stub perspective, zoom, rotation and translation only clear the frame and the
        /// view itself never changes, unlike SolidWorks.
        /// </summary>
        public void AddPerspective()
        {
            doc.Redraw();
        }

        public void ZoomByFactor(double factor)
        {
            doc.Redraw();
        }

        public void RotateAboutCenter(double x, double y)
        {
            doc.Redraw();
        }

        public void TranslateBy(double x, double y)
        {
            doc.Redraw();
        }
    }

    public class ModelDocExtension
    {
        private readonly ModelDoc2 doc;

        internal ModelDocExtension(ModelDoc2 doc)
        {
            this.doc = doc;
        }

        // RealView is always available on the stand-in.
        public bool ViewDisplayRealView { get; set; }

        public int MultiSelect2(object[] objects, bool append, SelectData data)
        {
            if (!append)
                doc.selection.Clear();
            if (objects != null)
                doc.selection.AddRange(objects.Except(doc.selection));
            return doc.selection.Count;
        }

        // Selects a solid body by its selection id or a feature by its name.
        public bool SelectByID2(string name, string type, double x, double y, double z, bool append, int mark, object callout, int options)
        {
            if (!append)
                doc.selection.Clear();
            object found = null;
            if (type == "SOLIDBODY")
                found = doc.bodies.FirstOrDefault(b => b.GetSelectionId() == name);
            else if (type == "BODYFEATURE")
                found = doc.features.FirstOrDefault(f => f.Name == name);
            if (found != null && !doc.selection.Contains(found))
                doc.selection.Add(found);
            return found != null;
        }

        // Evaluates the mass properties of the bodies in the model file.
        public MassProperty2 CreateMassProperty2()
        {
            // The result here holds only a count of body lines read afresh from the file, not the
            // computed mass, volume and other values that SolidWorks gives.
            return new MassProperty2(ModelDoc2.Values(doc.Read(), "body").Count());
        }
    }

    public class MassProperty2
    {
        internal readonly int bodyCount;

        internal MassProperty2(int bodyCount)
        {
            this.bodyCount = bodyCount;
        }
    }

    public class SelectionMgr
    {
        public SelectData CreateSelectData()
        {
            return new SelectData();
        }
    }

    public class SelectData
    {
    }

    public class Body2
    {
        private readonly string name;

        internal Body2(string name)
        {
            this.name = name;
        }

        public string GetSelectionId()
        {
            return name;
        }
    }

    public class FeatureManager
    {
        private readonly ModelDoc2 doc;

        internal FeatureManager(ModelDoc2 doc)
        {
            this.doc = doc;
        }

        // Combines the selected solid bodies into one body; the stand-in adds them whatever the
        // operation asked for.
        public Feature InsertCombineFeature(int operation, object mainBody, object toolBodies)
        {
            List<Body2> selected = doc.selection.OfType<Body2>().ToList();
            if (selected.Count == 0)
                return null;
            Feature feature = new Feature("Combine" + (doc.features.Count + 1), selected);
            doc.bodies.RemoveAll(selected.Contains);
            doc.bodies.Add(feature.result);
            doc.features.Add(feature);
            doc.selection.Clear();
            doc.Redraw();
            return feature;
        }
    }

    public class Feature
    {
        internal readonly List<Body2> bodies;
        internal readonly Body2 result;

        internal Feature(string name, List<Body2> bodies)
        {
            Name = name;
            this.bodies = bodies;
            result = new Body2(name);
        }

        public string Name { get; }

        public CombineBodiesFeatureData GetDefinition()
        {
            return new CombineBodiesFeatureData();
        }
    }

    public class CombineBodiesFeatureData
    {
        public bool AccessSelections(object doc, object component)
        {
            return true;
        }

        public void ReleaseSelectionAccess()
        {
        }
    }
}
