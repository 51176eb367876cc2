/*
 * Wraps an OpenGL 2D texture, made from a bitmap or as an empty surface, and packs bitmap-backed
 * textures into shared 2048×2048 atlases. Combine draws each member's bitmap into a
 * TexturePacker's big bitmap and re-uploads that bitmap to one GL texture. It then points every
 * member's GLId at that texture; Offset gives the member's place in the atlas, and Width/Height
 * become the atlas size. Members of one atlas share a single TexturePacker object, which is how
 * Combine tells whether two textures are already together. Only textures made by the Bitmap
 * constructor keep a bitmap, so only they can be combined.
 */
using System;
using OpenTK.Graphics.OpenGL;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
namespace TiltedEngine.Drawing
{
	/// Represents a Texture2D that can be passed to Draw functions
	public class Texture2D : IDisposable
	{
		public string Name;
		/// Width of the Texture2D
		public int Width;
		/// Height of the Texture2D
		public int Height;
		/// Offset of the Texture2D when combined
		public Point Offset;
		/// Texture ID 
		public uint GLId;

		/// <summary>
		/// Side length in pixels of every atlas; a texture larger than this in either dimension is
		/// never combined.
		/// </summary>
		const int packSz = 2048;

		/// <summary>
		/// Source bitmap kept after upload so Combine can redraw it into an atlas; it stays null
		/// for the other two constructors, which rules them out of combining.
		/// </summary>
		private Bitmap bmp;
		private readonly bool preventCombining;

		/// <summary>
		/// Atlas shared with the textures packed alongside this one; null until a successful
		/// Combine involves this texture.
		/// </summary>
		private TexturePacker packer;

		/**
		 * Create a new Texture2D based on a Bitmap image
		 * @param bmp texture image's bitmap
		*/
		public Texture2D(Bitmap bmp, string name, bool preventCombining)
		{
			Name = name;
			this.bmp = bmp;
			this.preventCombining = preventCombining;

			uint texid;
			// The texture is bound before TexImage2D and TexParameter because those calls act on
			// the currently bound texture.
			GL.GenTextures(1, out texid);

			GL.BindTexture(TextureTarget.Texture2D, texid);

			// GDI+ 32bpp ARGB pixels lie in memory as B, G, R, A bytes, which is why the upload
			// below uses PixelFormat.Bgra.
			BitmapData data =
				bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
					ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, data.Width, data.Height,
				0, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);

			bmp.UnlockBits(data);

			// Nearest filtering samples single texels without blending, and clamp-to-edge stops
			// sampling from wrapping around to the opposite edge.
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);

			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMinFilter.Nearest);

			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);

			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);

			this.GLId = texid;
			this.Width = bmp.Width;
			this.Height = bmp.Height;
			this.Offset = new Point(0, 0);
		}

		/// <summary>
		/// Wraps an existing GL texture id without allocating one; it has no bitmap, is marked
		/// non-combinable, and Offset keeps its default of (0,0).
		/// </summary>
		internal Texture2D(uint texId, int width, int height)
		{
			preventCombining = true;
			this.GLId = texId;
			this.Width = width;
			this.Height = height;
			this.Name = "Dynamic";
		}

		/// <summary>
		/// Allocates an uninitialised width×height GL texture by passing IntPtr.Zero as the pixel
		/// data; no bitmap is kept, so Combine always returns false for it.
		/// </summary>
		public Texture2D(int width, int height, string name, bool preventCombining)
		{
			Name = name;
			this.preventCombining = preventCombining;

			uint texid;
			GL.GenTextures(1, out texid);

			GL.BindTexture(TextureTarget.Texture2D, texid);

			GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, width, height,
				0, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, IntPtr.Zero);

			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);

			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMinFilter.Nearest);

			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);

			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);

			this.GLId = texid;
			this.Width = width;
			this.Height = height;
			this.Offset = new Point(0, 0);
		}

		/// <summary>
		/// Shared by all instances; once allocating an atlas bitmap throws, no new atlas is
		/// started, though textures can still join existing ones.
		/// </summary>
		static bool noCombine = false;

		/// <summary>
		/// Tries to put this texture and tex into one atlas and returns whether they share one
		/// afterwards. For example, a 4096×16 texture fails the size check, while two small
		/// textures get a new atlas and both end with Width = Height = 2048 and their own Offset.
		/// </summary>
		public bool Combine(Texture2D tex)
		{
			if (preventCombining || tex.preventCombining)
			{
				return false;
			}
			if (bmp == null || tex.bmp == null)
			{
				return false;
			}
			if (packer != null && packer == tex.packer)
			{
				return true;
			}
			// After packing, Width and Height equal packSz, so textures that are already packed
			// pass this check.
			if (Width > packSz || Height > packSz || tex.Width > packSz || tex.Height > packSz)
			{
				return false;
			}

			if (packer != null && tex.packer != null) //more complicated case, both are packed textures
			{
				//add all textures of the other packer to this one
				//as long as there is space, reposition them,
				//drop the other GLId and upload the combined bitmap
				var rectList = new List<Rectangle>();
				for (int i = 0; i < tex.packer.PackedTextures.Count; i++)
				{
					rectList.Add(new Rectangle(0, 0, tex.packer.PackedTextures[i].bmp.Width, tex.packer.PackedTextures[i].bmp.Height));
				}

				var resultList = new List<Rectangle>();

				// All of tex's atlas members must fit into this atlas together, or nothing is
				// moved and false is returned.
				if (packer.BoxPacker.InsertAll(rectList, resultList, MaxRectsBinPack.FreeRectChoiceHeuristic.RectBestShortSideFit))
				{
					GL.DeleteTextures(1, ref tex.GLId);

					var copyTo = tex.packer;

					// The loop pairs PackedTextures[i] with resultList[i], draws that bitmap
					// there, and moves the member's Offset, packer and GLId over to this atlas.
					for (int i = 0; i < copyTo.PackedTextures.Count; i++)
					{
						var packedTexture = copyTo.PackedTextures[i];
						packedTexture.Offset = new Point(resultList[i].X, resultList[i].Y);
						packedTexture.packer = packer;
						packer.BitmapGraphics.DrawImage(packedTexture.bmp, resultList[i]);
						packer.PackedTextures.Add(packedTexture);
						packedTexture.GLId = GLId;
					}

					// Every member now points at this atlas, so the emptied packer's bitmap and
					// Graphics are disposed and its fields cleared.
					copyTo.BigBitmap.Dispose();
					copyTo.BitmapGraphics.Dispose();
					copyTo.PackedTextures.Clear();
					copyTo.BigBitmap = null;
					copyTo.BitmapGraphics = null;
					copyTo.BoxPacker = null;
					copyTo.PackedTextures = null;

					//update the texture
					GL.BindTexture(TextureTarget.Texture2D, GLId);

					BitmapData data = packer.BigBitmap.LockBits(new Rectangle(0, 0, packSz, packSz),
						ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

					GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, data.Width, data.Height,
						0, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);

					packer.BigBitmap.UnlockBits(data);

					return true;
				}
				return false;
			}

			Texture2D packed;
			Texture2D notPacked;

			// The texture that already has an atlas hosts the other; if neither has one, this
			// texture becomes the host of a new atlas.
			if (tex.packer != null)
			{
				packed = tex;
				notPacked = this;
			}
			else
			{
				packed = this;
				notPacked = tex;
			}

			Rectangle resultRect2;
			if (packed.packer == null) //create a new packer
			{
				if (noCombine)
				{
					return false;
				}

				// Both rectangles are inserted before any bitmap is allocated. A zero-height
				// result means there was no room, and the unused packer is dropped.
				var boxPacker = new MaxRectsBinPack(packSz, packSz);
				Rectangle resultRect1 = boxPacker.Insert(packed.Width, packed.Height, MaxRectsBinPack.FreeRectChoiceHeuristic.RectBestShortSideFit);
				resultRect2 = boxPacker.Insert(notPacked.Width, notPacked.Height, MaxRectsBinPack.FreeRectChoiceHeuristic.RectBestShortSideFit);
				if (resultRect1.Height == 0 || resultRect2.Height == 0)
				{
					return false;
				}

				Bitmap bmp;
				try
				{
					// An ArgumentException from the 2048×2048 allocation sets noCombine, so later
					// calls stop trying to create atlases.
					bmp = new Bitmap(packSz, packSz);
				}
				catch (ArgumentException)
				{
					noCombine = true;
					return false;
				}

				packed.packer = new TexturePacker();
				packed.packer.BoxPacker = boxPacker;
				packed.packer.PackedTextures = new List<Texture2D>();
				packed.packer.BigBitmap = bmp;
				packed.packer.BitmapGraphics = Graphics.FromImage(packed.packer.BigBitmap);
				packed.packer.BitmapGraphics.CompositingMode = System.Drawing.Drawing2D.CompositingMode.SourceOver;
				// Nearest-neighbour interpolation copies the source pixels into the atlas without
				// smoothing.
				packed.packer.BitmapGraphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
				packed.packer.BitmapGraphics.DrawImage(packed.bmp, resultRect1);

				packed.packer.PackedTextures.Add(packed);

				packed.Offset = new Point(resultRect1.X, resultRect1.Y);
				// From here on, Width and Height describe the atlas and Offset gives the texture's
				// place inside it.
				packed.Width = packSz;
				packed.Height = packSz;
			}
			else //already a packer we can combine with
			{
				resultRect2 = packed.packer.BoxPacker.Insert(notPacked.Width, notPacked.Height, MaxRectsBinPack.FreeRectChoiceHeuristic.RectBestShortSideFit);
				if (resultRect2.Height == 0)
				{
					return false;
				}
			}

			notPacked.Offset = new Point(resultRect2.X, resultRect2.Y);
			notPacked.Width = packSz;
			notPacked.Height = packSz;
			packed.packer.BitmapGraphics.DrawImage(notPacked.bmp, resultRect2);
			packed.packer.PackedTextures.Add(notPacked);
			notPacked.packer = packed.packer;
			//ditch the old texture since we built a new one
			GL.DeleteTextures(1, ref notPacked.GLId);
			notPacked.GLId = packed.GLId;

			packed.Name = notPacked.Name = "Packed Texture";

			//update the texture
			GL.BindTexture(TextureTarget.Texture2D, packed.GLId);

			// The whole atlas bitmap is re-uploaded to the shared texture after every addition.
			BitmapData packedData = packed.packer.BigBitmap.LockBits(new Rectangle(0, 0, packSz, packSz),
				ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

			GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.Rgba, packedData.Width, packedData.Height,
				0, OpenTK.Graphics.OpenGL.PixelFormat.Bgra, PixelType.UnsignedByte, packedData.Scan0);

			packed.packer.BigBitmap.UnlockBits(packedData);

			return true;
		}

		/// <summary>
		/// Deletes the GL texture and zeroes GLId, so a second call on the same instance does
		/// nothing.
		/// </summary>
		public void Dispose()
		{
			if (GLId != 0)
			{
				GL.DeleteTextures(1, ref GLId);
				GLId = 0;
			}
		}
	}

	/// <summary>
	/// Per-atlas state held by reference by all member textures: the atlas bitmap, a Graphics that
	/// draws into it, the bin packer tracking free space, and the member list.
	/// </summary>
	class TexturePacker
	{
		public Bitmap BigBitmap;
		public Graphics BitmapGraphics;
		public MaxRectsBinPack BoxPacker;
		public List<Texture2D> PackedTextures;
	}
}
