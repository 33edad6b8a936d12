/*
 * LayoutPacket subtype with no members of its own; its type alone distinguishes it.
 */
using System;
using Screens.Exchange.UserControls;

namespace Screens.Exchange.Packets
{
    [Serializable]
    public class UnloadLayoutPacket : LayoutPacket
    {
    }
}
