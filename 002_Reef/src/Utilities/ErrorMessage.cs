/*
 * Shows modal error dialogs on the UI thread. While one dialog is open, a second dialog with the
 * same message and title is not shown.
 */
namespace Reef.Utilities
{
	using System;
	using System.Collections.Generic;
	using System.Windows;

	public class MessageInfo
	{
		public string Message { get; set; }
		public string Title { get; set; }
	}

	public static class ErrorMessage
	{
		private static List<MessageInfo> activeErrorDialogs = new List<MessageInfo>();

		internal static void Show(Exception ex)
		{
			Show(ex, "Error");
		}

		internal static void Show(string message)
		{
			Show(message, "Error");
		}

		internal static void Show(Exception ex, string title)
		{
			string message = null;
			if (ex != null && ex.Message != null)
			{
				message = ex.Message;
			}

			Show(message, title);
		}

		internal static void Show(string message, string title)
		{
			// These defaults keep the later Equals comparisons from running on null.
			if (message == null) message = "Unknown error";
			if (title == null) title = "Error";

			Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				bool dialogAlreadyExists = false;
				foreach (MessageInfo m in activeErrorDialogs)
				{
					// MessageBox.Show pumps messages while it is open, so another Show call can
					// arrive here re-entrantly. This match keeps that call from stacking an
					// identical dialog.
					if (m.Message.Equals(message) && m.Title.Equals(title))
					{
						dialogAlreadyExists = true;
						break;
					}
				}

				if (!dialogAlreadyExists)
				{
					MessageInfo mi = new MessageInfo();
					mi.Message = message;
					mi.Title = title;
					activeErrorDialogs.Add(mi);

					// A hidden topmost owner window pushes the dialog in front of other windows.
					Window window = new Window();
					window.Focus();
					window.Topmost = true;
					MessageBox.Show(window, message, title, MessageBoxButton.OK, MessageBoxImage.Error);
					window.Close();
					// The entry is removed once the user dismisses the box, so the same error can
					// be shown again later.
					activeErrorDialogs.Remove(mi);
				}
			}));
		}
	}
}
