/*
 * A certificate layout: a page size plus a list of text and image elements; a new one is hidden,
 * A4, with an empty list and CreateAllElements on.
 */
using System;
using System.Collections.Generic;

namespace TimeNet.Packets.Certificate
{
	[System.Serializable]
	public class Certificate
	{
		public Boolean Show { get; set; }
		public List<BaseElement> Elements { get; set; }
		public Boolean CreateAllElements { get; set; }
		public PageSizes PageSize { get; set;}

		public Certificate()
		{
			CreateAllElements = true;
			Elements = new List<BaseElement>();
			Show = false;
			PageSize = PageSizes.A4;
		}
	}
}
