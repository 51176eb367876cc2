/*
 * Wraps a sprite as a GUI widget whose size is the sprite's scaled frame, and adds a producer that
 * builds one from an XML element's "image" attribute. The producer yields no widget when that
 * sprite can't be resolved, and `SetSprite` ignores null.
 */
using TiltedEngine;
using System.Xml.Linq;

namespace ARPGGame.GUI
{
    public class SpriteWidget : Widget
    {
        private Sprite sprite;

        public override Sprite Sprite
        {
            get { return sprite; }
        }

        public SpriteWidget(Sprite sprite)
        {
            // With a null sprite, `SetSprite` returns early, so the widget starts with no sprite
            // and keeps its default size.
            SetSprite(sprite);
        }

        public override void Update(int ms)
        {
            base.Update(ms);

            Sprite.Update(ms);
        }

        /// <summary>
        /// Null is ignored, so the previous sprite and size stay in place.
        /// </summary>
        public void SetSprite(Sprite sprite)
        {
            if (sprite == null)
                return;
            this.sprite = sprite;
            // Size is frame size times scale, truncated. For example, a 10-pixel-wide frame at
            // scale 1.5 gives a width of 15.
            this.Width = (int)(sprite.Frame.Width * sprite.Scale);
            this.Height = (int)(sprite.Frame.Height * sprite.Scale);
        }
    }

    public class SpriteWidgetProducer : WidgetProducer
    {
        public override string Name
        {
            get { return "sprite"; }
        }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele)
        {
            Sprite sprite = GetAttributeSprite(c, res, ele, "image", null);
            if (sprite == null)
                return null;
            var w = new SpriteWidget(sprite);
            Finalize(c, w, ele);
            return w;
        }
    }
}
