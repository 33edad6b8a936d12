/*
 * Serializable packet with no members; its type alone carries the meaning.
 */
using System;

namespace Screens.Exchange.Packets
{
	[Serializable]
	public class UnloadAllLayoutsPacket
	{
        
    }
}
