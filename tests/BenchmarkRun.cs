using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

// Runs of the program must not overlap: each waits for the first "sldworks" process it finds.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObmeRex.SolidWorks.Tests
{
    /// <summary>
    /// One start of the built Benchmark.exe as the README starts it, in a folder of its own with
    /// the model list and stand-in models that a test writes.
    /// </summary>
    public class BenchmarkRun
    {
        public static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../bin"));
        static readonly string Root = Path.Combine(Path.GetTempPath(), "benchmark-tests");

        // The runs and the tests share a machine registry of their own; an earlier test run's files go.
        static BenchmarkRun()
        {
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
        }

        public readonly string Folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        public int ExitCode;
        public string Output;
        public string Log;
        public XDocument Score;

        public void Write(string name, params string[] lines)
        {
            string path = Path.Combine(Folder, "models", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }

        public void Part(string name, params string[] bodies)
        {
            Write(name, new[] { "SolidWorks stand-in part", "configuration BenchMark" }.Concat(bodies.Select(b => "body " + b)).Concat(new[] { "study Static 1" }).ToArray());
        }

        // Starts the program on the model list, or with no options without one, and waits for it;
        // options default to -installDir.
        public BenchmarkRun Start(IEnumerable<string> list, string options = null, Action whileRunning = null)
        {
            Directory.CreateDirectory(Folder);
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "Benchmark.exe") + "\"");
            if (list != null)
            {
                Write("list.txt", list.ToArray());
                string models = Uri.UnescapeDataString(new Uri(Bin + "/").MakeRelativeUri(new Uri(Path.Combine(Folder, "models"))).ToString());
                start.Arguments += " -l models/list.txt -d \"" + models + "\" -g grabs -s \"" + Folder + "/Score.xml\" -log \"" + Folder + "/logs/RunLog.txt\" -f 10 " + (options ?? "-installDir \"" + Bin + "/SOLIDWORKS\"");
            }
            start.WorkingDirectory = Folder;
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            start.EnvironmentVariables["HOME"] = Folder;
            using (Process p = Process.Start(start))
            {
                var output = p.StandardOutput.ReadToEndAsync();
                var error = p.StandardError.ReadToEndAsync();
                while (!p.WaitForExit(100))
                    whileRunning?.Invoke();
                ExitCode = p.ExitCode;
                Output = output.Result + error.Result;
            }
            string log = Path.Combine(Folder, "logs", "RunLog.txt");
            Log = File.Exists(log) ? File.ReadAllText(log) : "";
            string score = Path.Combine(Folder, "Score.xml");
            Score = File.Exists(score) ? XDocument.Load(score) : null;
            return this;
        }

        public IEnumerable<XElement> Cases(string model)
        {
            return Score.Root.Elements("TestCase").Where(c => (string)c.Element("Name") == model);
        }

        public XElement Case(string model, string testType)
        {
            return Cases(model).SingleOrDefault(c => (string)c.Attribute("TestType") == testType);
        }

        // The result has a time above zero and its grab exists where the program wrote it.
        public void AssertRan(string model, string testType)
        {
            XElement c = Case(model, testType);
            Assert.True(c != null, testType + " of " + model + " is not in the results");
            Assert.True(double.Parse((string)c.Element("Time")) > 0);
            Assert.True(File.Exists(Path.Combine(Folder, "grabs\\" + (string)c.Element("GrabName"))), "no grab for " + testType);
        }
    }
}
