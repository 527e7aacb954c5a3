/*
 * Names three anti-aliasing levels, valued 1 to 3 from None upward.
 */
namespace ObmeRex.SolidWorks
{
	public enum AntiAliasing
	{
		None = 1,
		EdgesAndSketches,
		FullScene
	}
}
