/*
 * Defines a named sequence of layouts, and LayoutPacket, the shared base that carries a file name,
 * a layout name and a collection of property settings; several other packets derive from
 * LayoutPacket.
 */
using System.Collections.ObjectModel;

namespace Screens.Exchange.Packets
{
    [System.Serializable]
    public class SequencePacket
    {
        public string SequenceName { get; set; }
        public ObservableCollection<SequenceLayout> Layouts { get; set; } = new ObservableCollection<SequenceLayout>();

    }

    [System.Serializable]
    public class SequenceLayout : LayoutPacket
    {
        /// <summary>
        /// Both limits are nullable; by default a layout gets 10 seconds and no finish count.
        /// </summary>
        public int? SecondsElapsed { get; set; } = 10;
        public int? CountFinished { get; set; } = null;

    }
    [System.Serializable]
    public class LayoutPacket{
        public string Filename { get; set; }
        public string LayoutName { get; set; }
	public ObservableCollection<SetPropertyPacket> Properties { get; set; } = new ObservableCollection<SetPropertyPacket>();

    }
}
