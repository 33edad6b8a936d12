// Stand-in for the DeckLink output library (evdaro.BlackmagicDesign), which plays a WPF element
// out of a Blackmagic Design DeckLink card. No card is attached here: creating the output fails
// as it does on a machine without one, and the server goes on without this output.
using System;

namespace evdaro.BlackmagicDesign
{
    public class DecklinkOutput
    {
        public DecklinkOutput(int cardIndex, string format, object element)
        {
            throw new InvalidOperationException("No DeckLink card " + cardIndex + " is attached.");
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }
}
