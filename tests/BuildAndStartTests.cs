using System.IO;
using System.Linq;
using Xunit;

namespace ObmeRex.SolidWorks.Tests
{
    public class BuildAndStartTests
    {
        [Fact]
        public void RunWarmsUpAndWritesModelLoadForEachModelThatOpened()
        {
            BenchmarkRun run = new BenchmarkRun();
            run.Part("a.sldprt", "Body1");
            run.Part("b&c.sldprt", "Body1");
            run.Start(new[] { "ADDRUN,SH", "a.sldprt", "missing.sldprt", "b&c.sldprt" });

            Assert.Equal(0, run.ExitCode);
            Assert.Contains(@"Opening model: ..\SWModels\TeapotOIT\teapot.sldprt", run.Log);
            Assert.DoesNotContain("Ignoring bad model Teapot OIT", run.Log);
            Assert.Contains("Ending Test", run.Log);
            Assert.NotNull(run.Case("a.sldprt", "ModelLoad"));
            Assert.NotNull(run.Case("b&c.sldprt", "ModelLoad"));
            // A model that failed to open must leave no case behind, not even ModelLoad.
            Assert.Empty(run.Cases("missing.sldprt"));
            Assert.Contains("File not found", run.Log);
        }

        [Fact]
        public void StartWithoutModelListLogsToTheWorkingFolderAndEndsWithMustSetModelList()
        {
            BenchmarkRun run = new BenchmarkRun().Start(null);

            Assert.NotEqual(0, run.ExitCode);
            Assert.Contains("must set model list", run.Output);
            Assert.Contains("Starting Test", File.ReadAllText(Path.Combine(run.Folder, "RunLog.txt")));
        }
    }
}
