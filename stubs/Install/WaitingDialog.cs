// Stand-in of the installer's waiting dialog: progress, a status text and, where it may be cancelled, a
// Cancel button. A worker thread drives it; ForceClose closes it.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EPiServer.Install.Internal
{
	public class WaitingDialog : Form
	{
		readonly ProgressBar _progress = new ProgressBar { Dock = DockStyle.Top };
		readonly Label _status = new Label { Dock = DockStyle.Top, Text = "Please wait..." };
		volatile bool _forceClose;
		volatile int _percent;

		public WaitingDialog() : this(true)
		{
		}

		public WaitingDialog(bool cancellable)
		{
			Text = "Please wait";
			Size = new Size(400, 140);
			StartPosition = FormStartPosition.CenterParent;
			ControlBox = false;
			if (cancellable)
				Controls.Add(new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom });
			Controls.Add(_progress);
			Controls.Add(_status);
		}

		/// <summary>Only a changed percentage is handed to the dialog, so a busy worker does not flood it.</summary>
		public int ProgressPercent
		{
			get { return _percent; }
			set
			{
				int percent = Math.Max(0, Math.Min(100, value));
				if (percent == _percent)
					return;
				_percent = percent;
				OnDialogThread(() => _progress.Value = percent);
			}
		}

		public string StatusText
		{
			get { return _status.Text; }
			set { OnDialogThread(() => _status.Text = value); }
		}

		/// <summary>Setting it closes the dialog with OK, also before it shows.</summary>
		public bool ForceClose
		{
			get { return _forceClose; }
			set
			{
				_forceClose = value;
				if (value)
					OnDialogThread(() => DialogResult = DialogResult.OK);
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (_forceClose)
				DialogResult = DialogResult.OK;
		}

		void OnDialogThread(Action action)
		{
			if (IsDisposed)
				return;
			if (InvokeRequired && IsHandleCreated)
				BeginInvoke(action);
			else if (!InvokeRequired)
				action();
		}
	}
}
