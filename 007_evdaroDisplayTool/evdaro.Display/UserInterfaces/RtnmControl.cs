using evdaro.Display.Rtnm;
using System;
using System.Windows.Forms;

namespace evdaro.UserInterfaces
{
    /// <summary>
    /// Dialog to control one RTNM: its port settings (the port reconnects on a change), its
    /// brightness, and a text to show.
    /// </summary>
    public class RtnmControl : Form
    {
        private readonly Rtnm rtnm;
        private readonly PropertyGrid propertyGrid = new PropertyGrid { Dock = DockStyle.Fill };
        internal readonly TrackBar brightnessTrackBar = new TrackBar { Dock = DockStyle.Bottom, TickStyle = TickStyle.None };
        internal readonly TextBox linesTextBox = new TextBox { Dock = DockStyle.Bottom, Multiline = true, Height = 60 };
        internal readonly Button sendButton = new Button { Dock = DockStyle.Bottom, Text = "Show text" };

        /// <param name="owner">The owner window, if a Form</param>
        /// <param name="maximumBrightness">Brightness of the slider's right end</param>
        public RtnmControl(Rtnm rtnm, object owner, int maximumBrightness)
        {
            this.rtnm = rtnm;
            Owner = owner as Form;
            Text = "RTNM " + rtnm.Settings;
            Width = 400;
            Height = 450;
            StartPosition = FormStartPosition.CenterParent;

            propertyGrid.SelectedObject = rtnm.Settings;
            propertyGrid.PropertyValueChanged += (sender, e) => rtnm.Port.Reconnect();
            brightnessTrackBar.Maximum = maximumBrightness;
            brightnessTrackBar.Value = maximumBrightness;
            brightnessTrackBar.ValueChanged += (sender, e) => rtnm.ChangeBrightness(brightnessTrackBar.Value);
            linesTextBox.Text = string.Join(Environment.NewLine, rtnm.LastSentLines);
            sendButton.Click += (sender, e) => rtnm.SendLines(linesTextBox.Lines);

            Controls.Add(propertyGrid);
            Controls.Add(linesTextBox);
            Controls.Add(sendButton);
            Controls.Add(brightnessTrackBar);
        }
    }
}
