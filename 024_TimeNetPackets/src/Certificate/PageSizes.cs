/*
 * Page sizes a certificate can use, with fixed numeric values.
 */
namespace TimeNet.Packets.Certificate
{
	public enum PageSizes
	{
		A4 = 5,
		Letter = 104
	}
}
