/*
 * Declares an empty internal class with no members.
 */
namespace evdaro.Communication.Timing.MyLaps
{
	internal class P2Base
	{
	}
}
