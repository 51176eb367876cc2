/*
 * Draws a menu's widget tree in one drawer batch under a matrix scaled by the menu scale. Each
 * widget is placed relative to its parent: the anchor picks a point in the space the parent leaves
 * over, and the offset adds pixels. The widget's sprite, text and visible children are then drawn
 * in that order.
 */
using System.Drawing;
using ARPGGame.GUI;
using ARPGGame.Menus;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using TiltedEngine;
using TiltedEngine.BitmapText;
using TiltedEngine.Drawing;

namespace ARPGGame
{
    public class MenuDrawer
    {
        // Drawer for menu stuff
        private Drawer drawer;

        public MenuDrawer()
        {
            drawer = new Drawer();
        }

        public void Initialize(ResourceBank resources)
        {
        }

        public void DrawMenu(GameMenu menu)
        {
            Matrix4 loadedMat = Matrix4.Scale(GameMenu.MenuScale);

            GL.LoadMatrix(ref loadedMat);

            drawer.Begin();
            DrawWidget(menu.Document, 0, 0);
            drawer.End();
        }

        private void DrawWidget(Widget widget, int originX, int originY)
        {
            if (widget.Parent != null)
            {
                // The anchor scales the spare room, not the parent's size: a parent 800 wide with
                // a widget 200 wide and anchor X 0.5 gives 300, and an offset X of 10 makes 310.
                // The root has no parent, so only its offset applies.
                originX += (int)(widget.Anchor.X * (widget.Parent.Width - widget.Width));
                originY += (int)(widget.Anchor.Y * (widget.Parent.Height - widget.Height));
            }
            originX += widget.Offset.X;
            originY += widget.Offset.Y;

            Sprite sprite = widget.Sprite;
            if (sprite != null)
                drawer.DrawSprite(sprite.Texture,
                    new RectangleF(originX, originY, widget.Width, widget.Height),
                    new Rectangle(sprite.Frame.X, sprite.Frame.Y, sprite.Frame.Width, sprite.Frame.Height),
                    widget.SpriteColor);
            if (widget.Text != null)
                drawer.DrawString(widget.Text, new Vector2(originX, originY), 1);

            foreach (Widget child in widget.Children)
            {
                // An invisible child is skipped along with everything beneath it; the root is
                // drawn whatever its Visible flag.
                if (!child.Visible) continue;

                DrawWidget(child, originX, originY);
            }
        }
    }
}
