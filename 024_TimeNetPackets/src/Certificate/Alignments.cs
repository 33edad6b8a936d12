/*
 * Text alignment choices for certificate text elements; Default is the zero value an unset field
 * takes.
 */
namespace TimeNet.Packets.Certificate
{
	public enum Alignments
	{
		Default = 0,
		Left = 1,
		Center = 2,
		Right = 3,
		Justify = 4
	}
}
