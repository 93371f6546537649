/*
 * Declares a four-value enum, whose default is NONE, and a string-callback delegate type.
 */
namespace LorreVex
{
	public enum eReadG
	{
		NONE,
		Change,
		LEDParm,
		Parm
	}

	public delegate void delegateRecvInfo1(string o);
}
