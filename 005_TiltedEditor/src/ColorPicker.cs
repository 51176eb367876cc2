/*
 * Builds a fixed tool window at screen centre with a labelled 0 to 255 slider per channel and a
 * preview swatch; each slider's handler rebuilds the whole colour from all sliders and passes it
 * on, so the caller sees every edit live.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TiltedEditor
{
	/// <summary>
	/// Window with one slider per channel; every change is passed to the callback at once.
	/// Cancel passes the starting colour back. The alpha slider is shown only when asked for.
	/// </summary>
	public class ColorPicker : Form
	{
		public ColorPicker(string title, bool alpha, Color color, Action<Color> changed)
		{
			Text = title;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			StartPosition = FormStartPosition.CenterScreen;
			ShowInTaskbar = false;

			string[] names = { "Red", "Green", "Blue", "Alpha" };
			int[] values = { color.R, color.G, color.B, color.A };
			var bars = new TrackBar[alpha ? 4 : 3];
			// The swatch is made opaque from R, G and B, so alpha never shows in it.
			var preview = new Panel { BackColor = Color.FromArgb(color.R, color.G, color.B), Location = new Point(250, 8), Size = new Size(40, 40), BorderStyle = BorderStyle.FixedSingle };
			Controls.Add(preview);

			for (int i = 0; i < bars.Length; i++)
			{
				var label = new Label { Location = new Point(8, 12 + i * 40), Width = 70, Text = names[i] + ": " + values[i] };
				// Each handler captures its own copy, since the shared loop variable would read
				// bars.Length in every handler.
				int channel = i;
				bars[i] = new TrackBar { Location = new Point(80, 8 + i * 40), Width = 160, Maximum = 255, TickFrequency = 32, Value = values[i] };
				bars[i].ValueChanged += (s, e) =>
				{
					label.Text = names[channel] + ": " + bars[channel].Value;
					// Without an alpha slider, bars[3] is never read and the starting alpha is
					// kept.
					Color c = Color.FromArgb(alpha ? bars[3].Value : color.A, bars[0].Value, bars[1].Value, bars[2].Value);
					preview.BackColor = Color.FromArgb(c.R, c.G, c.B);
					changed(c);
				};
				Controls.Add(label);
				Controls.Add(bars[i]);
			}

			var ok = new Button { Text = "OK", Location = new Point(134, 16 + bars.Length * 40) };
			var cancel = new Button { Text = "Cancel", Location = new Point(215, 16 + bars.Length * 40) };
			// OK only closes, so the last colour passed to the callback stands.
			ok.Click += (s, e) => Close();
			cancel.Click += (s, e) =>
			{
				changed(color);
				Close();
			};
			Controls.Add(ok);
			Controls.Add(cancel);
			AcceptButton = ok;
			CancelButton = cancel;
			// Three sliders give a height of 170 pixels, four give 210.
			ClientSize = new Size(300, 50 + bars.Length * 40);
		}
	}
}
