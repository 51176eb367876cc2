/*
 * Lays out text with a bitmap font whose glyphs carry metrics, kerning and a texture page.
 * MakeText runs FixText to drop carriage returns and characters the font lacks, and to insert
 * breaks that keep lines within a pixel width; BuildText then groups glyph quads per page into a
 * BitmapString.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using TiltedEngine.Drawing;
namespace TiltedEngine.BitmapText {
	public class BitmapFont {
		private int lineHeight;
		private Dictionary<char, Glyph> glyphs;
		private Texture2D[] pages;

		internal BitmapFont(int lineHeight, Dictionary<char, Glyph> glyphs, Texture2D[] pages) {
			this.glyphs = glyphs;
			this.pages = pages;
			this.lineHeight = lineHeight;
		}

		public int GetLineHeight() { return this.lineHeight; }

		/// <summary>
		/// The first pass keeps only newlines and characters that have glyphs, because the second
		/// pass indexes glyphs directly while it tracks the pen x through kerning and advances.
		/// </summary>
		public string FixText(int width, string text, int numLines) {
			StringBuilder str = new StringBuilder();
			foreach (char chr in text) {
				if (chr == '\r') continue;
				if (chr == '\n') { str.Append('\n'); continue; }
				if (!this.glyphs.ContainsKey(chr)) {
					Console.WriteLine("Font lacks glyph for character '" + chr + "' (" +
						(int)chr + ")");
					continue;
				}
				str.Append(chr);
			}
			text = str.ToString();
			str = new StringBuilder();

			int x = 0;
			int wordWrapPos = -1;
			int wordWrapCharPos = -1;
			int lines = 0;
			Glyph glPrev = null;
			for (int i = 0; i < text.Length; i++) {
				char chr = text[i];
				if (glPrev != null && glPrev.Kerning.ContainsKey(chr))
					x += glPrev.Kerning[chr];

				if (chr == '\n') {
					str.Append('\n');
					x = 0;
					lines++;
					wordWrapCharPos = -1;
					continue;
				}

				if (chr == ' ') {
					wordWrapCharPos = str.Length;
					wordWrapPos = i;
				}

				// After numLines breaks the output restarts empty, so only the final block of
				// lines is returned; MakeText passes int.MaxValue, so this never happens for it.
				if (lines >= numLines) {
					str = new StringBuilder();
					lines = 0;
					wordWrapCharPos = -1;
				}

				str.Append(chr);
				Glyph gl = this.glyphs[chr];
				glPrev = gl;
				x += gl.Advance;

				// Example: width 100 and text 'ab cd' where 'd' pushes x past 100. The output is
				// cut back to just before the space, and i returns to the space so the loop
				// resumes at 'c'. A newline then takes the space's place. With no space on the
				// line, the break goes right after the overflowing character.
				if (x > width) {
					if (wordWrapCharPos == -1) {
						// No word wrap position on this line...too much text
						str.Append('\n');
						lines++;
						x = 0;
					}
					else {
						// Last line had word wrap position...wrap on it
						str.Remove(wordWrapCharPos, str.Length - wordWrapCharPos);
						i = wordWrapPos;
						wordWrapCharPos = -1;
						str.Append('\n');
						lines++;
						x = 0;
					}
				}
			}

			return str.ToString();
		}

		public BitmapString MakeText(int width, string text) {
			text = FixText(width, text, int.MaxValue);
			return BuildText(text);
		}

		private BitmapString BuildText(string text) {
			int x = 0;
			int y = 0;
			int maxWidth = 0;
			List<GlyphQuad>[] pageGlyphs = new List<GlyphQuad>[this.pages.Length];
			for (int i = 0; i < this.pages.Length; i++) pageGlyphs[i] = new List<GlyphQuad>();
			Glyph glPrev = null;
			foreach (char chr in text) {
				if (glPrev != null && glPrev.Kerning.ContainsKey(chr)) x += glPrev.Kerning[chr];
				if (chr == '\n') { x = 0; y += this.lineHeight; continue; }
				Glyph gl = this.glyphs[chr];
				glPrev = gl;
				int offX = x + gl.XOffset;
				int offY = y + gl.YOffset;

				GlyphQuad q = new GlyphQuad(
					new Rectangle(offX, offY, gl.Width, gl.Height),
					new Rectangle(gl.X1, gl.Y1, gl.X2 - gl.X1, gl.Y2 - gl.Y1));
				pageGlyphs[gl.Page].Add(q);

				x += gl.Advance;
				if (maxWidth < x) maxWidth = x;
			}

			// Height is one lineHeight per newline plus one for the last line, and width is the
			// largest pen x reached.
			BitmapString str = new BitmapString(maxWidth, y + this.lineHeight);

			for (int i = 0; i < this.pages.Length; i++) {
				if (pageGlyphs[i].Count == 0) continue;
				str.AddPageText(this.pages[i], pageGlyphs[i]);
			}

			return str;
		}

		public bool ContainsCharacter(char ch) {
			return this.glyphs.ContainsKey(ch);
		}

		public int GetWidth(char ch) {
			Glyph gl;
			if (!this.glyphs.TryGetValue(ch, out gl)) return 0;
			return gl.Width;
		}

		/// <summary>
		/// A length of zero or less, or one running past the end, means the rest of the string.
		/// Length then becomes the end index: 'hello' with start 1 and length 10 ends at 5. The
		/// widest line is returned, and a character without a glyph throws.
		/// </summary>
		public int GetWidth(string str, int start = 0, int length = -1) {
			if (length <= 0 || length > str.Length - start) length = str.Length - start;
			length += start;

			int x = 0;
			int maxWidth = 0;
			Glyph glPrev = null;

			for (int i = start; i < length; i++) {
				char chr = str[i];
				if (glPrev != null && glPrev.Kerning.ContainsKey(chr)) x += glPrev.Kerning[chr];
				if (chr == '\n') { x = 0; continue; }
				Glyph gl = this.glyphs[chr];
				glPrev = gl;

				x += gl.Advance;
				if (maxWidth < x) maxWidth = x;
			}

			return maxWidth;
		}
	}
}
