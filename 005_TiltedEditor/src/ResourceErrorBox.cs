/*
 * Shows the error lines in a read-only, unwrapped, scrollable text box that fills a 600x300
 * dialog, with one OK button docked below it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TiltedEditor
{
	/// <summary>
	/// Lists the errors met while loading resources.
	/// </summary>
	public class ResourceErrorBox : Form
	{
		public ResourceErrorBox(string[] errors)
		{
			Text = "Resource errors";
			ClientSize = new Size(600, 300);
			StartPosition = FormStartPosition.CenterParent;

			var text = new TextBox
			{
				Dock = DockStyle.Fill,
				Multiline = true,
				ReadOnly = true,
				WordWrap = false,
				ScrollBars = ScrollBars.Both,
				Lines = errors
			};
			var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
			Controls.Add(text);
			Controls.Add(ok);
			AcceptButton = ok;
			// Enter and Escape both press OK, so either key closes the dialog with
			// DialogResult.OK.
			CancelButton = ok;
		}
	}
}
