namespace ObmeRex.SolidWorks
{
    /// <summary>
    /// One model of the model list, with the tests enabled for it and the results collected for it.
    /// </summary>
    public class ModelBench
    {
        public string modelPath;
        public string grabPath;
        public bool valid;

        /// <summary>-1 means no per-model limit: the command-line frame count is used.</summary>
        public int maxFrame = -1;
        public bool enableGPUtest = true;
        /// <summary>Nonzero runs the CPU tests.</summary>
        public int enableCPUtest = 1;
        public bool enableSIMULATEtest;
        public bool enableDRAWINGtest;
        public bool enableCPUMASSPROPtest;
        public bool enableCPUBOOLADDtest;
        public bool measureGPGPUvisualize;
        public bool largeDesignReview;
        /// <summary>Holds until InitializeRun finds RealView missing.</summary>
        public bool measureRealView = true;
        /// <summary>The CPU tests take grabs from the same view, so that they are comparable.</summary>
        public bool cpuScreenGrab = true;

        public double modelLoadTime;
        public double modelModeTransitionTime;
        public int modelModeTransitionCount;

        /// <summary>Results per iteration, one slot per test in the order of its run list.</summary>
        public double[][] timeResultGPU;
        public double[][] timeResultCPU;
        public double[][] timeResultGPGPU;
        public string[] GPUgrabNames;
        public string[] CPUgrabNames;
        public string[] GPGPUgrabNames;
    }
}
