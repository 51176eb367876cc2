/*
 * Provides a plain container widget with fixed dimensions, and a producer that builds it from a
 * "group" XML element. The width and height attributes default to 0, and the base Finalize call
 * applies the remaining shared widget setup.
 */
using System.Xml.Linq;


namespace ARPGGame.GUI
{
	/// <summary>
	/// Widget that groups stuff together
	/// </summary>
	public class GroupWidget : Widget
	{
		public GroupWidget(int width, int height) { this.Width = width; this.Height = height; }
		public void SetBounds(int width, int height) { this.Width = width; this.Height = height; }
	}

	/// <summary>
	/// Loads from XML to produce GroupWidgets
	/// </summary>
	public class GroupWidgetProducer : WidgetProducer
	{
		public override string Name
		{
			get { return "group"; }
		}

		public override Widget Produce(WidgetLoadingContext c, TiltedEngine.ResourceBank res, XElement ele)
		{
			int width = GetAttributeInt(c, ele, "width", 0);
			int height = GetAttributeInt(c, ele, "height", 0);

			var widget = new GroupWidget(width, height);
			base.Finalize(c, widget, ele);
			return widget;
		}
	}
}
