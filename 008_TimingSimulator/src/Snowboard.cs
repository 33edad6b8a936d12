using System.Windows.Forms;

namespace TimingSimulator
{
    /// <summary>
    /// Window of the Snowboard.NET simulation, opened from the Applications menu.
    /// </summary>
    public class Snowboard : Form
    {
        public Snowboard()
        {
            Text = "Snowboard.NET";
        }
    }
}
