/*
 * Shows a message box that picks its implementation at run time. On Vista or later, as reported by
 * the Windows API Code Pack, it shows a TaskDialog owned by the calling thread's active window;
 * otherwise it shows a Windows Forms MessageBox. Callers pass the library-neutral Buttons and
 * Icons enums, and each path maps them through its own pair of Pick methods. A new enum member
 * therefore needs a case in both the old and new mappers, or that path throws
 * NotSupportedException.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;
using MS.WindowsAPICodePack.Internal;

namespace evdaro.ApiCodepack
{
	/// <summary>
	/// Holds the user32 call and the OS version checks that MessageBox.Show uses to choose its
	/// dialog and set its owner.
	/// </summary>
	public class ApiCodepack{
		/// <summary>
		/// Returns the active window attached to the calling thread's message queue, or zero if
		/// there is none; the result becomes the TaskDialog owner.
		/// </summary>
		[DllImport("user32.dll")]
		public static extern IntPtr GetActiveWindow();
		
		public static bool RunningOnVista{
			get{
				return CoreHelpers.RunningOnVista;
			}
		}
		
		public static bool RunningOnWin7{
			get{
				return CoreHelpers.RunningOnWin7;
			}
		}
	}
	
	
	
	public class MessageBox
	{
		public static void Show(string text)
		{
			MessageBox.Show(text, "", "", MessageBox.Buttons.Ok, MessageBox.Icons.None);
		}
		public static void Show(string text,string caption,MessageBox.Buttons buttons,MessageBox.Icons icon)
		{
			MessageBox.Show(text, caption, "", buttons, icon);
		}
		public static void Show(string text, string caption, string footer, MessageBox.Buttons buttons, MessageBox.Icons icon)
		{
			// The version check picks the path, and the TaskDialog branch returns early so that
			// only one dialog is shown.
			if (ApiCodepack.RunningOnVista)
			{
				Microsoft.WindowsAPICodePack.Dialogs.TaskDialog taskDialog = new Microsoft.WindowsAPICodePack.Dialogs.TaskDialog();
				taskDialog.OwnerWindowHandle = ApiCodepack.GetActiveWindow();
				taskDialog.Caption = caption;
				taskDialog.Text = text;
				taskDialog.StandardButtons = MessageBox.PickButton(buttons);
				taskDialog.Icon = MessageBox.PickIcon(icon);
				taskDialog.Show();
				return;
			}
			System.Windows.Forms.MessageBox.Show(text, caption, MessageBox.PickOldButton(buttons), MessageBox.PickOldIcon(icon));
		}
		
		private static System.Windows.Forms.MessageBoxIcon PickOldIcon(MessageBox.Icons icon)
		{
			MessageBox.Icons icons = icon;
			switch (icons)
			{
				case MessageBox.Icons.None:
					return System.Windows.Forms.MessageBoxIcon.None;
				// In Windows Forms, Asterisk, Exclamation and Hand share their values with
				// Information, Warning and Error.
				case MessageBox.Icons.Information:
					return System.Windows.Forms.MessageBoxIcon.Asterisk;
				case MessageBox.Icons.Warning:
					return System.Windows.Forms.MessageBoxIcon.Exclamation;
				case MessageBox.Icons.Error:
					return System.Windows.Forms.MessageBoxIcon.Hand;
				// Reached only for values outside the enum, such as (Icons)7.
				default:
					throw new NotSupportedException();
			}
		}
		
		private static Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardIcon PickIcon(MessageBox.Icons icon)
		{
			MessageBox.Icons icons = icon;
			switch (icons)
			{
				case MessageBox.Icons.None:
					return TaskDialogStandardIcon.None;
				case MessageBox.Icons.Information:
					return TaskDialogStandardIcon.Information;
				case MessageBox.Icons.Warning:
					return TaskDialogStandardIcon.Warning;
				case MessageBox.Icons.Error:
					return TaskDialogStandardIcon.Error;
				default:
					throw new NotSupportedException();
			}
		}
		
		private static System.Windows.Forms.MessageBoxButtons PickOldButton(MessageBox.Buttons button)
		{
			MessageBox.Buttons buttons = button;
			switch (buttons)
			{
				case MessageBox.Buttons.Ok:
					return System.Windows.Forms.MessageBoxButtons.OK;
				case MessageBox.Buttons.OkCancel:
					return System.Windows.Forms.MessageBoxButtons.OKCancel;
				case MessageBox.Buttons.YesNo:
					return System.Windows.Forms.MessageBoxButtons.YesNo;
				default:
					throw new NotSupportedException();
			}
		}
		
		private static Microsoft.WindowsAPICodePack.Dialogs.TaskDialogStandardButtons PickButton(MessageBox.Buttons button)
		{
			MessageBox.Buttons buttons = button;
			switch (buttons)
			{
				case MessageBox.Buttons.Ok:
					return TaskDialogStandardButtons.Ok;
				case MessageBox.Buttons.OkCancel:
					// TaskDialog standard buttons are flags, so combinations are built with
					// bitwise OR.
					return TaskDialogStandardButtons.Ok | TaskDialogStandardButtons.Cancel;
				case MessageBox.Buttons.YesNo:
					return TaskDialogStandardButtons.Yes | TaskDialogStandardButtons.No;
				default:
					throw new NotSupportedException();
			}
		}
		
		public enum Buttons
		{
			Ok,
			OkCancel,
			YesNo
		}
		
		public enum Icons
		{
			None,
			Information,
			Warning,
			Error
		}
	}
}
