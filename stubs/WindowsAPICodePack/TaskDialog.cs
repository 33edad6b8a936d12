// Stand-in for the Windows API Code Pack's task dialog (Microsoft.WindowsAPICodePack.Dialogs), shown
// as a plain Windows Forms dialog: instruction, text, expandable details, command links and buttons.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    [Flags]
    public enum TaskDialogStandardButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8 }

    public enum TaskDialogStandardIcon { None, Information, Warning, Error }

    public enum TaskDialogExpandedDetailsLocation { ExpandFooter }

    public class TaskDialogCommandLink
    {
        public TaskDialogCommandLink(string name, string text)
        {
            Name = name;
            Text = text;
        }

        public string Name { get; set; }
        public string Text { get; set; }
        public bool Default { get; set; }
        public event EventHandler Click;
        internal void RaiseClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class TaskDialog
    {
        Form form;

        public IntPtr OwnerWindowHandle { get; set; }
        public string Caption { get; set; }
        public string InstructionText { get; set; }
        public string Text { get; set; }
        public bool Cancelable { get; set; }
        public TaskDialogStandardIcon Icon { get; set; }
        public TaskDialogStandardButtons StandardButtons { get; set; }
        public string DetailsExpandedLabel { get; set; }
        public string DetailsCollapsedLabel { get; set; }
        public string DetailsExpandedText { get; set; }
        public TaskDialogExpandedDetailsLocation ExpansionMode { get; set; }
        public List<TaskDialogCommandLink> Controls { get; } = new List<TaskDialogCommandLink>();

        class Owner : IWin32Window
        {
            public IntPtr Handle { get; set; }
        }

        /// <summary>Shows the dialog modally. Command links raise Click and leave closing to their handler.</summary>
        public void Show()
        {
            form = new Form { Text = Caption ?? "", FormBorderStyle = FormBorderStyle.FixedDialog, MinimizeBox = false, MaximizeBox = false,
                ControlBox = Cancelable, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, StartPosition = FormStartPosition.CenterParent };
            var panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true, Padding = new Padding(10) };
            form.Controls.Add(panel);
            Label AddLabel(string text, Font font) { var l = new Label { Text = text, AutoSize = true, MaximumSize = new Size(460, 0), Font = font }; panel.Controls.Add(l); return l; }
            if (!string.IsNullOrEmpty(InstructionText)) AddLabel(InstructionText, new Font(form.Font.FontFamily, 11, FontStyle.Bold));
            if (!string.IsNullOrEmpty(Text)) AddLabel(Text, form.Font);
            foreach (var link in Controls)
            {
                var b = new Button { Text = link.Text, AutoSize = true, TextAlign = ContentAlignment.MiddleLeft };
                b.Click += (s, e) => link.RaiseClick();
                panel.Controls.Add(b);
                if (link.Default) form.AcceptButton = b;
            }
            var buttons = new FlowLayoutPanel { AutoSize = true };
            foreach (TaskDialogStandardButtons sb in new[] { TaskDialogStandardButtons.Ok, TaskDialogStandardButtons.Yes, TaskDialogStandardButtons.No, TaskDialogStandardButtons.Cancel })
                if ((StandardButtons & sb) != 0 || (sb == TaskDialogStandardButtons.Ok && StandardButtons == TaskDialogStandardButtons.None && Controls.Count == 0))
                {
                    var b = new Button { Text = sb.ToString(), AutoSize = true };
                    b.Click += (s, e) => Close();
                    buttons.Controls.Add(b);
                }
            if (!string.IsNullOrEmpty(DetailsExpandedText))
            {
                var details = new TextBox { Text = DetailsExpandedText, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Size = new Size(460, 160), Visible = false };
                var toggle = new Button { Text = DetailsCollapsedLabel ?? "", AutoSize = true };
                toggle.Click += (s, e) => { details.Visible = !details.Visible; toggle.Text = (details.Visible ? DetailsExpandedLabel : DetailsCollapsedLabel) ?? ""; };
                buttons.Controls.Add(toggle);
                panel.Controls.Add(buttons);
                panel.Controls.Add(details);
            }
            else panel.Controls.Add(buttons);
            form.ShowDialog(OwnerWindowHandle == IntPtr.Zero ? null : new Owner { Handle = OwnerWindowHandle });
        }

        public void Close() => form?.Close();
    }
}
