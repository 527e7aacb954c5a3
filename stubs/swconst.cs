// Stand-in for the SolidWorks API's constants (SolidWorks.Interop.swconst): only the members that
// Benchmark.cs names, with values taken from its callers where they fix one.
using System;

namespace SolidWorks.Interop.swconst
{
    public enum swDocumentTypes_e
    {
        swDocPART = 1,
        swDocASSEMBLY,
        swDocDRAWING
    }

    [Flags]
    public enum swOpenDocOptions_e
    {
        swOpenDocOptions_Silent = 1,
        swOpenDocOptions_ReadOnly = 2,
        swOpenDocOptions_ViewOnly = 4,
        swOpenDocOptions_AutoMissingConfig = 8
    }

    // Zero means no error.
    public enum swFileLoadError_e
    {
        swFileNotFoundError = 1,
        swFutureVersion,
        swLiquidMachineDoc
    }

    public enum swWindowState_e
    {
        swWindowNormal
    }

    // Agrees with the project's DisplayMode enum, whose values the display tests pass as they are.
    public enum swViewDisplayMode_e
    {
        swViewDisplayMode_Shaded = 4
    }

    public enum swStandardViews_e
    {
        swDimetricView
    }

    public enum swBodyType_e
    {
        swSolidBody
    }

    public enum swSaveAsVersion_e
    {
        swSaveAsCurrentVersion
    }

    public enum swSaveAsOptions_e
    {
        swSaveAsOptions_Copy = 1
    }
}
