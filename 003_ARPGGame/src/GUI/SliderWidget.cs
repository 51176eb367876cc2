/*
 * A horizontal slider widget holds a value between 0 and 1, and a producer builds it from XML.
 * Setting Value clamps it, moves both thumb children to the matching pixel position and fires the
 * change callback. Mouse clicks, drags and keyboard steps all go through that setter. Update shows
 * the first child when the slider is unfocused and the second when it has focus.
 */
using System;
using System.Xml.Linq;
using TiltedEngine;
using System.Drawing;

namespace ARPGGame.GUI
{
	public class SliderWidget : Widget
	{
		private Sprite sprite;
		private float _value;

		private Action<Widget> valueChanged;
		private int padding;

		/// <summary>
		/// Input is enabled only when a change callback was given, so a slider built without one
		/// ignores clicks and drags.
		/// </summary>
		public override bool Clickable { get { return valueChanged != null; } }
		public override bool Dragable { get { return valueChanged != null; } }

		public override Sprite Sprite { get { return sprite; } }

		public float Value { 
			get
			{
				return _value;
			}
			set
			{
				// Out-of-range input is clamped rather than rejected, so 1.3 becomes 1 and -0.2
				// becomes 0.
				_value = Math.Max(0, Math.Min(1, value));
				// The thumb travels over the track width minus its own width and both paddings.
				// For example, with Width 200, a thumb 20 wide and padding 10, the value 0.5 gives
				// 0.5 * 160 + 10 = 90 pixels.
				Point offset = new Point((int) (_value * (Width - Children[0].Width - padding * 2) + padding), 0);
				// The setter needs at least two children; both share one offset because Update
				// shows only one of them at a time.
				Children[0].Offset = offset;
				Children[1].Offset = offset;

				if (valueChanged != null)
					valueChanged(this);
			}

		}

		public SliderWidget(Sprite image, int padding, Action<Widget> valueChanged)
		{
			sprite = image;
			this.valueChanged = valueChanged;
			this.padding = padding;

			// The widget takes the size of the scaled sprite frame, so the thumb range above
			// depends on the image scale.
			Width = (int) (image.Frame.Width * image.Scale);
			Height = (int) (image.Frame.Height * image.Scale);
		}

		public override void Update(int ms)
		{
			base.Update(ms);
			Sprite.Update(ms);

			if (HasFocus)
			{
				Children[0].Visible = false;
				Children[1].Visible = true;
			}
			else
			{
				Children[0].Visible = true;
				Children[1].Visible = false;
			}
		}

		public override void MouseTrigger(int x, int y)
		{
			// Maps the click x onto the padded track. With Width 200 and padding 10, x = 10 gives
			// 0 and x = 110 gives 0.5; clicks in the padding are clamped by the setter.
			Value = (float)(x - padding) / (Width - padding * 2);
		}

		public override void KeyboardTrigger(int d)
		{
			// A direction of 0 cycles the value: it steps by 0.1 and wraps back to 0 once it is
			// already at 1.
			if (d == 0)
			{
				if (Value == 1)
				{
					Value = 0;
				}
				else
				{
					Value = Value + 0.1f;
				}
			}
			else
			{
				// Any other direction moves the value by d tenths, so -1 steps down by 0.1,
				// clamped at the ends.
				Value = Value + d / 10f;
			}
		}
	}

	public class SliderWidgetProducer : WidgetProducer
	{
		public override string Name { get { return "slider"; } }

		public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele)
		{
			// Without an image attribute no slider is produced and null is returned.
			Sprite s = this.GetAttributeSprite(c, res, ele, "image", null);
			if (s == null)
				return null;

			int padding = this.GetAttributeInt(c, ele, "padding", 0);

			// The value attribute names a menu function that is called on every value change.
			Action<Widget> valueChanged = c.GUILoader.Menu.GetFunction(this.GetAttributeString(c, ele, "value", null));

			SliderWidget b = new SliderWidget(s, padding, valueChanged);
			this.Finalize(c, b, ele);
			return b;
		}
	}
}
