/*
 * Builds a modal pick dialog: the entries are copied once, and each change to the filter box
 * rebuilds the visible list from that copy with a case-insensitive substring match. Selecting an
 * entry sets PickedEntry and enables OK, and double-clicking a picked entry closes the dialog with
 * OK.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace TiltedEditor
{
	/// <summary>
	/// Dialog to pick one entry of a list; typing in the box above the list narrows it down.
	/// </summary>
	public class ListPicker : Form
	{
		public object PickedEntry { get; private set; }

		public ListPicker(string title, IEnumerable entries)
		{
			// The copy lets every filter change start again from the full set, even when the
			// enumerable can only be read once.
			var all = new ArrayList();
			foreach (var entry in entries)
			{
				all.Add(entry);
			}

			Text = title;
			ClientSize = new Size(320, 400);
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;

			var list = new ListBox { Dock = DockStyle.Fill, IntegralHeight = false };
			var filter = new TextBox { Dock = DockStyle.Top };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 32 };
			var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Enabled = false };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			// The filled list is added before the docked bars, so it is laid out last and takes
			// only the space they leave.
			Controls.Add(list);
			Controls.Add(filter);
			Controls.Add(buttons);
			AcceptButton = ok;
			CancelButton = cancel;
			ActiveControl = filter;

			list.Items.AddRange(all.ToArray());
			filter.TextChanged += (s, e) =>
			{
				// An empty filter matches every entry, since each string contains "", so clearing
				// the box shows the full list again.
				string text = filter.Text.ToLowerInvariant();
				list.BeginUpdate();
				list.Items.Clear();
				foreach (var entry in all)
				{
					if (entry.ToString().ToLowerInvariant().Contains(text))
					{
						list.Items.Add(entry);
					}
				}
				list.EndUpdate();
			};
			list.SelectedIndexChanged += (s, e) =>
			{
				// OK only while an entry is picked, so callers never get a null entry.
				PickedEntry = list.SelectedItem;
				ok.Enabled = PickedEntry != null;
			};
			list.DoubleClick += (s, e) =>
			{
				// A double-click on empty space with nothing selected leaves the dialog open.
				if (PickedEntry != null)
				{
					DialogResult = DialogResult.OK;
				}
			};
		}
	}
}
