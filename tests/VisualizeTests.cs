/*
 * Checks how the run finds SolidWorks and Visualize and what it does with their ray-trace tests.
 * One test registers both products under Windows installer keys and expects the logged install
 * folders to come from there. Others pass -installDir: one runs CPU and GPGPU ray tracing where
 * only one model has a Visualize project, and one gives a Visualize folder with no renderer. A
 * last test watches the process's registry store to see that the old-pipeline option switches a
 * performance value off during the run and back on at its end.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Win32;
using Xunit;

namespace ObmeRex.SolidWorks.Tests
{
    public class VisualizeTests
    {
        /// <summary>
        /// Installer product entries for the local system account (S-1-5-18); each product is a
        /// subkey whose InstallProperties hold its name and folder.
        /// </summary>
        const string Products = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Products\";

        [Fact]
        public void InstallFoldersAreFoundThroughTheInstallerEntries()
        {
            BenchmarkRun run = new BenchmarkRun();
            string solidWorks = Path.Combine(run.Folder, "Programs", "SW");
            string visualize = Path.Combine(run.Folder, "Programs", "Visualize");
            Directory.CreateDirectory(visualize);
            // The copied Visualize files give the registered folder a working renderer, unlike the
            // empty folder in the later test.
            foreach (string file in Directory.GetFiles(Path.Combine(BenchmarkRun.Bin, "SOLIDWORKS Visualize")))
                File.Copy(file, Path.Combine(visualize, Path.GetFileName(file)));
            Register("TestSolidWorks", "SOLIDWORKS 2024", solidWorks);
            Register("TestVisualize", "SOLIDWORKS Visualize 2024", visualize);
            run.Write("bracket.SLDASM", "SolidWorks stand-in assembly", "configuration BenchMark");
            run.Write("bracket.svpj", "Visualize stand-in project");
            // The try/finally removes the registry entries even when Start throws, so no later run
            // finds them.
            try
            {
                // An empty option string passes no -installDir, so both folders can only come from
                // the registry entries written above.
                run.Start(new[] { "ADDRUN,CPURENDER", "bracket" }, "");
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(Products + "TestSolidWorks");
                Registry.LocalMachine.DeleteSubKeyTree(Products + "TestVisualize");
            }

            Assert.Equal(0, run.ExitCode);
            // Carriage returns are dropped so a trailing "\n" marks the end of the logged path on
            // either line ending.
            Assert.Contains("SWinstallDirectory = " + solidWorks + "\n", run.Log.Replace("\r", ""));
            Assert.Contains("SWvisualizeInstallDirectory = " + visualize + "\n", run.Log.Replace("\r", ""));
            run.AssertRan("bracket", "CPU Raytrace");
        }

        static void Register(string product, string displayName, string folder)
        {
            // CreateSubKey makes any missing keys along the path, and Flush writes the values out
            // before the benchmark process reads them.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Products + product + @"\InstallProperties"))
            {
                key.SetValue("DisplayName", displayName);
                key.SetValue("InstallLocation", folder);
                key.Flush();
            }
        }

        [Fact]
        public void RayTraceTestsLandWithTheirImagesAndAMissingProjectLeavesOnlyItsOwnOut()
        {
            BenchmarkRun run = new BenchmarkRun();
            run.Write("bracket.SLDASM", "SolidWorks stand-in assembly", "configuration BenchMark");
            run.Write("bracket.svpj", "Visualize stand-in project");
            run.Part("gear.sldprt", "Gear");
            // Only bracket has a .svpj project, so gear.sldprt keeps just ModelLoad and CPU
            // Rebuild and loses every ray-trace case.
            run.Start(new[] { "ADDRUN,CPURENDER", "ADDRUN,CPUTESS", "ADDRUN,GPURAYTRACEvisualize", "ADDRUN,GPURAYTRACEvisualizeHybrid", "bracket", "GPURAYTRACE", "gear.sldprt", "GPURAYTRACE" });

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Solidworks install directory provided by commandline", run.Log);
            run.AssertRan("bracket", "CPU Raytrace");
            run.AssertRan("bracket", "GPGPU Visualize");
            run.AssertRan("bracket", "GPGPU Visualize Hybrid");
            Assert.Equal("bracketVisualizeGPGPUhybrid/bracketVisualizeGPGPUhybrid.jpg", (string)run.Case("bracket", "GPGPU Visualize Hybrid").Element("GrabName"));
            run.AssertRan("gear.sldprt", "CPU Rebuild");
            Assert.Equal(new[] { "ModelLoad", "CPU Rebuild" }, run.Cases("gear.sldprt").Select(c => (string)c.Attribute("TestType")));
        }

        [Fact]
        public void VisualizeFolderWithoutTheRendererLeavesEveryCpuTestOut()
        {
            BenchmarkRun run = new BenchmarkRun();
            // Here -installDir names a folder with a Simulation subfolder, and its sibling
            // Visualize folder is empty.
            Directory.CreateDirectory(Path.Combine(run.Folder, "SW", "Simulation"));
            Directory.CreateDirectory(Path.Combine(run.Folder, "SOLIDWORKS Visualize"));
            run.Part("gear.sldprt", "Gear", "Hub");
            run.Start(new[] { "ADDRUN,SH", "ADDRUN,CPURENDER", "ADDRUN,CPUTESS", "ADDRUN,CPUCONVERT", "ADDRUN,CPUBOOLADD", "ADDRUN,CPUMASSPROP", "ADDRUN,CPUSIMULATE", "gear.sldprt", "BOOLADD,YES", "MASSPROP,YES", "SIMULATE,YES" }, "-installDir \"" + run.Folder + "/SW\"");

            Assert.Equal(0, run.ExitCode);
            Assert.Contains("Visualize not found.. disabling CPU and GPGPU tests", run.Log);
            // With no renderer every CPU test is dropped, even tessellation and mass properties,
            // so only the display results remain.
            Assert.Equal(new[] { "ModelLoad", "AvgModeTransition", "Shaded" }, run.Cases("gear.sldprt").Select(c => (string)c.Attribute("TestType")));
        }

        [Fact]
        public void OldPipelineIsOffForTheRunAndOnAgainAtItsEnd()
        {
            BenchmarkRun run = new BenchmarkRun();
            run.Part("gear.sldprt", "Gear");
            // The registry store the process writes under the run folder, as a values.xml file
            // inside the key's folder.
            string values = Path.Combine(run.Folder, ".mono/registry/CurrentUser/software/solidworks/solidworks 2024/performance/values.xml");
            bool offSeen = false;
            // offSeen keeps any sighting of "0" across calls of the callback, because |= never
            // clears it once set.
            run.Start(new[] { "ITERATION,4", "ADDRUN,SH", "gear.sldprt" }, "-oldpipe -installDir \"" + BenchmarkRun.Bin + "/SOLIDWORKS\"", () => offSeen |= Pipeline(values) == "0");

            Assert.Equal(0, run.ExitCode);
            Assert.True(offSeen);
            Assert.Equal("1", Pipeline(values));
        }

        // The value as the process has last written it to its registry store; null while the store is
        // absent or being written.
        static string Pipeline(string values)
        {
            try
            {
                // The performance value is read from the value element whose name attribute
                // matches the pipeline setting.
                return XDocument.Load(values).Root.Elements("value").Single(v => (string)v.Attribute("name") == "Use Performance Pipeline 2024").Value;
            }
            catch (Exception e) when (e is IOException || e is System.Xml.XmlException)
            {
                return null;
            }
        }
    }
}
