/*
 * Choices for TextElement.Template: Free plus names matching competitor fields.
 */
namespace TimeNet.Packets.Certificate
{
	public enum Templates
	{
		Free = 0,
		Name = 1,
		Bib = 2,
		Nation = 3,
		Class = 4,
		Group = 5,
		Club = 6,
		Total = 7,
		Rank = 8
	}
}
