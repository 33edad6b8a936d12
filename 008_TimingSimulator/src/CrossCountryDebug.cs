using System.Windows.Forms;

namespace TimingSimulator
{
    /// <summary>
    /// Window of the CrossCountry.NET simulation, opened from the Applications menu.
    /// </summary>
    public class CrossCountryDebug : Form
    {
        public CrossCountryDebug()
        {
            Text = "CrossCountry.NET";
        }
    }
}
