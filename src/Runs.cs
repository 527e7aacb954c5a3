using System.Collections.Generic;

namespace ObmeRex.SolidWorks
{
    /// <summary>
    /// The tests of one kind, in the order of the model list's ADDRUN lines.
    /// </summary>
    public class Runs : List<TestRun>
    {
    }
}
