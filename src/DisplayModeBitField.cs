namespace ObmeRex.SolidWorks
{
    /// <summary>
    /// Each member is a single distinct bit, so flags combine with bitwise OR and are tested with
    /// AND; new members need the next unused power of two.
    /// </summary>
    public enum DisplayModeBitField
    {
        /// <summary>Shaded mode (DisplayMode.Shaded)</summary>
        SH = 0x00000001,
        /// <summary>Shaded with edges mode (DisplayMode.ShadedWithEdges)</summary>
        SHE = 0x00000002,
        /// <summary>Wireframe mode (DisplayMode.Wireframe)</summary>
        WF = 0x00000004,
        /// <summary>Hidden lines gray mode (DisplayMode.HiddenLinesGrayed)</summary>
        HLG = 0x00000008,
        /// <summary>Hidden lines removed mode (DisplayMode.HiddenLinesRemoved)</summary>
        HLR = 0x00000010,
        /// <summary>RealView mode</summary>
        REALVIEW = 0x00000020,
        /// <summary>Shadow mode</summary>
        SHADOW = 0x00000040,
        /// <summary>Ambient occlusion mode</summary>
        AO = 0x00000080,
        /// <summary>Full screen anti-aliasing mode</summary>
        FSAA = 0x00000100,
        /// <summary>Drawing mode</summary>
        DRAWING = 0x00000200
    }
}
