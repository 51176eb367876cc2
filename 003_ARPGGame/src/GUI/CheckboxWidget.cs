/*
 * A checkbox widget that flips Checked on a mouse or keyboard trigger and then calls its onCheck
 * action with itself. Its producer builds it from a "checkbox" XML element, filling missing images
 * from earlier ones and naming the callback through the menu.
 */
using System;
using System.Xml.Linq;

using TiltedEngine;

namespace ARPGGame.GUI
{
	public class CheckboxWidget : Widget
	{
		public bool Checked;
		
		private Sprite normal;
		private Sprite down;
		private Sprite chk;
		private Sprite chkDown;
		
		private Action<Widget> onCheck;
		
		public override bool Clickable
		{
			// The checkbox is clickable only when an onCheck action was supplied.
			get { return onCheck != null; }
		}
		
		public override Sprite Sprite
		{
			// The displayed sprite follows Checked, choosing between the checked and normal
			// images.
			get { return Checked ? chk : normal; }
		}
		
		public CheckboxWidget(Sprite normal, Sprite down, Sprite chk, Sprite chkDown, Action<Widget> onCheck) : base()
		{
			this.normal = normal;
			this.down = down;
			
			this.chk = chk;
			this.chkDown = chkDown;
			
			this.onCheck = onCheck;
			
			// The widget size is the normal frame scaled by the sprite's Scale.
			Width = (int)(normal.Frame.Width * normal.Scale);
			Height = (int)(normal.Frame.Height * normal.Scale);
		}
		
		public override void MouseTrigger(int x, int y)
		{
			Checked = !Checked;
			onCheck(this);
		}

		public override void KeyboardTrigger(int d)
		{
			Checked = !Checked;
			onCheck(this);
		}
	}
	
	public class CheckboxWidgetProducer : WidgetProducer
	{
		public override string Name
		{
			get { return "checkbox"; }
		}
		
		public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele)
		{
			Sprite normal = GetAttributeSprite(c, res, ele, "img_normal", null);
			// The fallbacks chain: down uses normal, checked uses down, and checked_down uses
			// checked. So only img_normal is needed, and without it no widget is produced.
			Sprite down = GetAttributeSprite(c, res, ele, "img_down", normal);
			
			Sprite chk = GetAttributeSprite(c, res, ele, "img_checked", down);
			Sprite chkDown = GetAttributeSprite(c, res, ele, "img_checked_down", chk);
			
			if (normal == null)
				return null;
			
			// The "check" attribute names a function that is looked up on the menu.
			Action<Widget> onCheck = c.GUILoader.Menu.GetFunction(GetAttributeString(c, ele, "check", null));
			CheckboxWidget chkw = new CheckboxWidget(normal, down, chk, chkDown, onCheck);
			Finalize(c, chkw, ele);
			return chkw;
		}
	}
}
