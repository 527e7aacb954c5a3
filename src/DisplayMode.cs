/*
 * Names five display modes valued 1 to 5; Shaded is 4 though declared last.
 */
namespace ObmeRex.SolidWorks
{
	public enum DisplayMode
	{
		Wireframe = 1,
		HiddenLinesRemoved,
		HiddenLinesGrayed,
		ShadedWithEdges = 5,
		Shaded = 4
	}
}
