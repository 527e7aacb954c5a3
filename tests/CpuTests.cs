/*
 * Drives every CPU test through one run over four kinds of part: one with two bodies, one with
 * none, one whose CPU,NO flag skips it, and one with bodies but no study. For each, it checks
 * which cases land in the results and in what order. It also checks the side files the run leaves:
 * the solver log and the grab name are there, and the temporary STEP export is gone.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ObmeRex.SolidWorks.Tests
{
    public class CpuTests
    {
        [Fact]
        public void CpuTestsRunOnPartsAndSkipWhatAModelCannotOrMayNotRun()
        {
            BenchmarkRun run = new BenchmarkRun();
            run.Part("gear.sldprt", "Gear", "Hub");
            run.Part("shell.sldprt");
            run.Part("skipped.sldprt", "Body1");
            // Written by hand so the file has a configuration and a body but no study line, which
            // leaves CPU Simulate nothing to run.
            run.Write("nostudy.sldprt", "SolidWorks stand-in part", "configuration BenchMark", "body Body1");
            string[] flags = { "BOOLADD,YES", "MASSPROP,YES", "SIMULATE,YES" };
            // Each model name is followed by the flag lines that apply to it, so gear and shell
            // get the same three flags while missing.sldprt has none.
            run.Start(new[] { "ADDRUN,CPUTESS", "ADDRUN,CPUCONVERT", "ADDRUN,CPUBOOLADD", "ADDRUN,CPUMASSPROP", "ADDRUN,CPUSIMULATE", "gear.sldprt" }
                .Concat(flags).Concat(new[] { "shell.sldprt" }).Concat(flags).Concat(new[] { "skipped.sldprt", "CPU,NO", "missing.sldprt", "nostudy.sldprt", "SIMULATE,YES" }));

            Assert.Equal(0, run.ExitCode);
            foreach (string name in new[] { "CPU Rebuild", "CPU Convert", "CPU Boolean Addition", "CPU Mass Properties", "CPU Simulate" })
                run.AssertRan("gear.sldprt", name);
            Assert.Equal("gear.sldprtsimulate.jpg", (string)run.Case("gear.sldprt", "CPU Simulate").Element("GrabName"));
            Assert.True(File.Exists(Path.Combine(run.Folder, "logs", "gear-Static 1-BenchMark-Solver.txt")));
            Assert.False(File.Exists(Path.Combine(run.Folder, "logs", "temp.STEP")));
            // shell.sldprt has no bodies, so Boolean Addition drops out of its cases while the
            // tests after it still run in order.
            Assert.Equal(new[] { "ModelLoad", "CPU Rebuild", "CPU Convert", "CPU Mass Properties", "CPU Simulate" }, run.Cases("shell.sldprt").Select(c => (string)c.Attribute("TestType")));
            Assert.Empty(run.Cases("skipped.sldprt"));
            Assert.Empty(run.Cases("missing.sldprt"));
            // Every successful start of the application must be paired with an exit, however many
            // models were skipped.
            Assert.Equal(Regex.Matches(run.Log, "Starting SolidWorks - sucessfully started").Count, Regex.Matches(run.Log, "Exiting SolidWorks").Count);
            Assert.Contains("No study", run.Log);
            Assert.Equal(new[] { "ModelLoad", "CPU Rebuild", "CPU Convert" }, run.Cases("nostudy.sldprt").Select(c => (string)c.Attribute("TestType")));
        }
    }
}
