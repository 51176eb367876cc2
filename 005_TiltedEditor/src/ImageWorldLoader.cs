using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using TiltedEngine.WorldObjects;
using TiltedEngine.WorldObjects.WorldObjectProducers;

namespace TiltedEditor
{
	/// <summary>
	/// Builds walls of the theme_a doodads from a picture. Every dark pixel is a wall cell of one
	/// world unit (8 texels, the width of a_h_8). A cell takes the piece that joins its wall
	/// neighbours; a suffix names the side the piece sits on: a_h_cap_r ends a wall on its right,
	/// a_crn_l_up is a top-left corner, a_x_t_up a junction in a top wall. Straight runs take a
	/// 16 piece for two cells and an 8 piece for a cell left over. The picture is centred on the
	/// camera.
	/// </summary>
	public class ImageWorldLoader
	{
		const int Up = 1, Down = 2, Left = 4, Right = 8;

		DoodadsEditorLayer layer;
		DoodadType h8, h16, v8, v16;
		// Indexed by the neighbour bits of a cell.
		DoodadType[] pieces = new DoodadType[16];

		public ImageWorldLoader(DoodadsEditorLayer layer, DoodadType pillar, DoodadType h8, DoodadType h16, DoodadType v8, DoodadType v16,
			DoodadType cross, DoodadType tUp, DoodadType tDown, DoodadType tLeft, DoodadType tRight,
			DoodadType capRight, DoodadType capLeft, DoodadType capDown, DoodadType capUp,
			DoodadType cornerLeftDown, DoodadType cornerLeftUp, DoodadType cornerRightDown, DoodadType cornerRightUp)
		{
			this.layer = layer;
			this.h8 = h8;
			this.h16 = h16;
			this.v8 = v8;
			this.v16 = v16;
			pieces[0] = pillar;
			pieces[Up | Down | Left | Right] = cross;
			pieces[Left | Right | Down] = tUp;
			pieces[Left | Right | Up] = tDown;
			pieces[Up | Down | Right] = tLeft;
			pieces[Up | Down | Left] = tRight;
			pieces[Left] = capRight;
			pieces[Right] = capLeft;
			pieces[Up] = capDown;
			pieces[Down] = capUp;
			pieces[Up | Right] = cornerLeftDown;
			pieces[Down | Right] = cornerLeftUp;
			pieces[Up | Left] = cornerRightDown;
			pieces[Down | Left] = cornerRightUp;
		}

		/// <summary>
		/// Places the walls of the picture in the world and returns them.
		/// </summary>
		public List<WorldObject> LoadImage(Image image)
		{
			Bitmap bmp = new Bitmap(image);
			int w = bmp.Width, h = bmp.Height;
			// One cell of margin all round, so border pixels see empty neighbours.
			bool[,] wall = new bool[w + 2, h + 2];
			bool[,] done = new bool[w + 2, h + 2];
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					Color c = bmp.GetPixel(x, y);
					wall[x + 1, y + 1] = c.A > 127 && c.GetBrightness() < 0.5f;
				}
			}

			Vector2 origin = TiltedEditorViewControl.SnapToGrid(TiltedEditorForm.Instance.gameView.GetCameraPos() - new Vector2(w / 2, h / 2));
			var objs = new List<WorldObject>();
			for (int y = 1; y <= h; y++)
			{
				for (int x = 1; x <= w; x++)
				{
					if (!wall[x, y] || done[x, y])
					{
						continue;
					}

					int n = Neighbours(wall, x, y);
					DoodadType type = pieces[n];
					if (n == (Left | Right))
					{
						bool two = Neighbours(wall, x + 1, y) == (Left | Right);
						done[x + 1, y] = two;
						type = two ? h16 : h8;
					}
					else if (n == (Up | Down))
					{
						bool two = Neighbours(wall, x, y + 1) == (Up | Down);
						done[x, y + 1] = two;
						type = two ? v16 : v8;
					}

					WorldObject obj = type.Produce(origin + new Vector2(x - 1, y - 1));
					WorldManagement.Instance.AddItem(layer, obj);
					objs.Add(obj);
				}
			}

			return objs;
		}

		static int Neighbours(bool[,] wall, int x, int y)
		{
			return (wall[x, y - 1] ? Up : 0) | (wall[x, y + 1] ? Down : 0) | (wall[x - 1, y] ? Left : 0) | (wall[x + 1, y] ? Right : 0);
		}
	}
}
