using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace ObmeRex.SolidWorks.Tests
{
    public class DisplayTests
    {
        /// <summary>
        /// The last entry stacks RealView, shadows and ambient occlusion on Shaded, and its result
        /// name joins the parts with underscores.
        /// </summary>
        static readonly string[] DisplayRuns = { "ADDRUN,SH", "ADDRUN,SHE", "ADDRUN,HLG", "ADDRUN,HLR", "ADDRUN,WF", "ADDRUN,SH,REALVIEW,SHADOW,AO" };

        [Fact]
        public void EachDisplayTestLandsInResultsUnderItsNameWithTimeAndGrab()
        {
            BenchmarkRun run = new BenchmarkRun();
            run.Part("gear.sldprt", "Gear");
            run.Start(new[] { "ITERATION,2" }.Concat(DisplayRuns).Concat(new[] { "gear.sldprt", "MaxFrames,20" }));

            Assert.Equal(0, run.ExitCode);
            foreach (string name in new[] { "Shaded", "ShadedWithEdges", "HiddeLinesGrayed", "HiddenLinesRemoved", "Wireframe", "Shaded_RealView_Shadow_AO" })
                run.AssertRan("gear.sldprt", name);
            Assert.Equal("gear.sldprtWireframe.jpg", (string)run.Case("gear.sldprt", "Wireframe").Element("GrabName"));
            Assert.NotNull(run.Case("gear.sldprt", "AvgModeTransition"));
            Assert.Equal("none", (string)run.Score.Root.Attribute("AASetting"));
            // With ITERATION,2 the Wireframe test is started twice for the one model, so its start
            // line appears exactly twice.
            Assert.Equal(2, Regex.Matches(run.Log, "Running GPU test  Start Wireframe").Count);
        }

        [Fact]
        public void FsaaGpuNoAndLargeDesignReviewShapeTheResults()
        {
            BenchmarkRun run = new BenchmarkRun();
            run.Part("review.sldprt", "Body1");
            run.Part("nogpu.sldprt", "Body1");
            run.Start(new[] { "ADDRUN,SH", "ADDRUN,SH,REALVIEW", "review.sldprt", "LargeDesignReview", "nogpu.sldprt", "GPU,NO" }, "-fsaa -installDir \"" + BenchmarkRun.Bin + "/SOLIDWORKS\"");

            Assert.Equal(0, run.ExitCode);
            Assert.Equal("FSAA", (string)run.Score.Root.Attribute("AASetting"));
            run.AssertRan("review.sldprt", "Shaded");
            Assert.Null(run.Case("review.sldprt", "Shaded_RealView"));
            Assert.Contains("Skipping RealView test FSAA not supported Shaded_RealView", run.Log);
            Assert.Empty(run.Cases("nogpu.sldprt"));
        }

        [Fact]
        public void DrawingTestRunsAndAMissingDrawingKeepsLaterResultsInPlace()
        {
            BenchmarkRun run = new BenchmarkRun();
            run.Write("bracket.SLDASM", "SolidWorks stand-in assembly", "configuration BenchMark");
            run.Write("bracket.SLDDRW", "SolidWorks stand-in drawing", "configuration BenchMark");
            run.Write("frame.SLDASM", "SolidWorks stand-in assembly", "configuration BenchMark");
            // Only bracket has a matching .SLDDRW file, so frame must skip Drawing yet still run
            // Shaded and Wireframe under its own grab names.
            run.Start(new[] { "ADDRUN,SH", "ADDRUN,DRAWING", "ADDRUN,WF", "bracket", "DRAWING,YES", "frame", "DRAWING,YES" });

            Assert.Equal(0, run.ExitCode);
            run.AssertRan("bracket", "Drawing");
            Assert.Equal("bracket.SLDDRWDrawing.jpg", (string)run.Case("bracket", "Drawing").Element("GrabName"));
            run.AssertRan("bracket", "Wireframe");
            Assert.Null(run.Case("frame", "Drawing"));
            run.AssertRan("frame", "Shaded");
            run.AssertRan("frame", "Wireframe");
            Assert.Equal("frame.SLDASMWireframe.jpg", (string)run.Case("frame", "Wireframe").Element("GrabName"));
        }
    }
}
