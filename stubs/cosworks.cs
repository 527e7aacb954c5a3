// Stand-in for the SolidWorks Simulation API (SolidWorks.Interop.cosworks): a solver is not rebuilt
// here. Meshing reads the bodies from the model file, and the analysis writes its solver report
// beside the model as <model>-<study>-<configuration>-Solver.txt.
using System.IO;
using System.Linq;
using SolidWorks.Interop.sldworks;

namespace SolidWorks.Interop.cosworks
{
    public class CwAddincallback
    {
        internal CwAddincallback(SldWorks app)
        {
            CosmosWorks = new CosmosWorks(app);
        }

        public CosmosWorks CosmosWorks { get; }
    }

    public class CosmosWorks
    {
        private readonly SldWorks app;

        internal CosmosWorks(SldWorks app)
        {
            this.app = app;
        }

        public CWModelDoc ActiveDoc => app.activeDoc == null ? null : new CWModelDoc(app.activeDoc);
    }

    public class CWModelDoc
    {
        internal CWModelDoc(ModelDoc2 doc)
        {
            StudyManager = new CWStudyManager(doc);
        }

        public CWStudyManager StudyManager { get; }
    }

    public class CWStudyManager
    {
        private readonly ModelDoc2 doc;

        internal CWStudyManager(ModelDoc2 doc)
        {
            this.doc = doc;
        }

        // Null when the model has no study at that index.
        public CWStudy GetStudy(int index)
        {
            return index < doc.studies.Count ? new CWStudy(doc, doc.studies[index]) : null;
        }
    }

    public class CWStudy
    {
        private readonly ModelDoc2 doc;

        internal CWStudy(ModelDoc2 doc, string name)
        {
            this.doc = doc;
            Name = name;
        }

        public string Name { get; }
        public CWMesh Mesh { get; } = new CWMesh();

        // Meshes the bodies of the model file.
        public int CreateMesh(int quality, double size, double tolerance)
        {
            Mesh.bodies = ModelDoc2.Values(doc.Read(), "body").ToArray();
            Mesh.settings = "quality " + quality + ", size " + size + ", tolerance " + tolerance;
            return 0;
        }

        // Solves the meshed study and writes the solver report; 1 when the study is not meshed.
        public int RunAnalysis()
        {
            if (Mesh.bodies == null)
                return 1;
            string report = Path.Combine(Path.GetDirectoryName(doc.path), Path.GetFileNameWithoutExtension(doc.path) + "-" + Name + "-" + doc.configuration + "-Solver.txt");
            File.WriteAllLines(report, new[] { "Study: " + Name, "Configuration: " + doc.configuration, "Mesh: " + Mesh.settings }.Concat(Mesh.bodies.Select(body => "Body: " + body)));
            return 0;
        }
    }

    public class CWMesh
    {
        internal string[] bodies;
        internal string settings;
    }
}
