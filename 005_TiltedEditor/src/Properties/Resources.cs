using System;
using System.ComponentModel;
using System.Drawing;

namespace TiltedEditor.Properties
{
	/// <summary>
	/// The editor's images: blank placeholders of the sizes the code uses.
	/// </summary>
	internal static class Resources
	{
		/// <summary>
		/// The script-node icon sheet: 14 by 13 cells of 43x43 pixels.
		/// </summary>
		internal static Bitmap icons
		{
			get { return new Bitmap(14 * 43, 13 * 43); }
		}
	}

	/// <summary>
	/// The form's resource manager; every image it asks for (the filter buttons) is a blank 16x16.
	/// </summary>
	internal class FormResources : ComponentResourceManager
	{
		public FormResources(Type type) : base(type)
		{
		}

		public override object GetObject(string name)
		{
			return new Bitmap(16, 16);
		}
	}
}
