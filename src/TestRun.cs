namespace ObmeRex.SolidWorks
{
    /// <summary>
    /// One test of an ADDRUN line: its name is built from the line's tokens, and each token sets
    /// its flag.
    /// </summary>
    public class TestRun
    {
        public string name;
        public DisplayMode dm;
        public DisplayModeBitField DmB;
        public bool RealView;
        public bool Shadows;
        public bool AO;
        public bool FSAA;
        public bool Drawing;
        public bool CPUrender;
        public bool CPUrebuild;
        public bool CPUsimulate;
        public bool CPUconvert;
        public bool CPUbooleanAdd;
        public bool CPUmassProp;
        public bool GPUvisualize;
        public bool GPUvisualizeHybrid;
    }
}
