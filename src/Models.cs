using System.Collections.Generic;

namespace ObmeRex.SolidWorks
{
    /// <summary>
    /// The models of the model list, in their order.
    /// </summary>
    public class Models : List<ModelBench>
    {
    }
}
