/*
 * Creates an offscreen target of up to four same-sized colour textures that drawing can be
 * redirected into. Setup runs BeginBuildingRenderTarget, one AddRenderTarget per texture, then
 * FinalizeRenderTarget. Each use then pairs Bind with Unbind and calls SetRenderTarget in between
 * to switch textures. When framebuffer objects are unavailable, fbo is -1 and drawing goes to
 * whatever framebuffer is current. In that case the rendered area is copied into the active
 * texture whenever the target changes or Unbind runs.
 */
using System;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;

namespace TiltedEngine.Drawing
{
    public class RenderTarget : IDisposable
    {
        private bool alpha;

        /// <summary>
        /// Framebuffer handle: 0 before BeginBuildingRenderTarget, -1 when the framebuffer entry
        /// points are missing, otherwise the generated name.
        /// </summary>
        private int fbo;
        /// <summary>
        /// Count of textures made so far, which is also the slot the next AddRenderTarget fills and
        /// its colour attachment number.
        /// </summary>
        private uint numTextures;
        private Texture2D[] textures;

        /// <summary>
        /// Texture that receives the next copy in the fallback path; -1 until Bind selects target
        /// 0.
        /// </summary>
        private int currTarget;

        public readonly int Width;
        public readonly int Height;

        public Texture2D GetTexture(int target)
        {
            return textures[target];
        }

        public RenderTarget(int width, int height, bool hasAlpha = true)
        {
            this.Width = width;
            this.Height = height;
            this.alpha = hasAlpha;
            textures = new Texture2D[4];
            numTextures = 0;
            fbo = 0;
            currTarget = -1;
        }

        public void Dispose()
        {
            if (fbo > 0)
            {
                GL.DeleteFramebuffers(1, ref fbo);

                for (int i = 0; i < numTextures; i++)
                {
                    textures[i].Dispose();
                }
            }
        }

        public void BeginBuildingRenderTarget()
        {
            try
            {
                // The framebuffer stays bound so the following AddRenderTarget calls attach to it.
                GL.GenFramebuffers(1, out fbo);
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbo);
            }
            catch(EntryPointNotFoundException)
            {
                // A missing GL entry point switches the whole object to the copy-based fallback.
                fbo = -1;
            }
        }

        public void AddRenderTarget(bool clampToBorder = false)
        {
            // The texture is created in both modes; in the fallback it is filled later by
            // CopyTexImage2D.
            textures[numTextures] = MakeTexture(Width, Height, clampToBorder);

            if (fbo > -1)
            {
                FramebufferAttachment at = FramebufferAttachment.ColorAttachment0;

                // Texture n goes to colour attachment n, which SetRenderTarget relies on when it
                // adds the target index to ColorAttachment0.
                switch (numTextures)
                {
                    case 0:
                        at = FramebufferAttachment.ColorAttachment0;
                        break;
                    case 1:
                        at = FramebufferAttachment.ColorAttachment1;
                        break;
                    case 2:
                        at = FramebufferAttachment.ColorAttachment2;
                        break;
                    case 3:
                        at = FramebufferAttachment.ColorAttachment3;
                        break;
                    default:
                        numTextures++;
                        return;
                }

                GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, at, TextureTarget.Texture2D, textures[numTextures].GLId, 0);
            }

            numTextures++;
        }

        public bool FinalizeRenderTarget()
        {
            // The fallback has nothing to validate and reports success.
            if (fbo == -1)
                return true;

            bool crash = false;

            if (GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer) != FramebufferErrorCode.FramebufferComplete)
            {
                crash = true;
            }

            if (numTextures > 4)
            {
                crash = true;
            }
            
            // Restores the default framebuffer so drawing is not redirected until Bind.
            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            return !crash;
        }

        private Texture2D MakeTexture(int width, int height, bool clampToBorder)
        {
            uint texHandle;
            GL.GenTextures(1, out texHandle);
            GL.BindTexture(TextureTarget.Texture2D, texHandle);
            if (clampToBorder)
            {
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToBorder);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToBorder);
            }
            else
            {
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
            }
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Linear);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Linear);
            // A null data pointer allocates Width by Height storage without uploading pixels;
            // alpha picks RGBA or RGB for both the internal and the upload format.
            GL.TexImage2D(TextureTarget.Texture2D, 0, alpha? PixelInternalFormat.Rgba: PixelInternalFormat.Rgb, width, height, 0, alpha? PixelFormat.Rgba : PixelFormat.Rgb, PixelType.UnsignedByte, IntPtr.Zero);

            return new Texture2D(texHandle, width, height);
        }

        public void Bind()
        {
            if (fbo > -1)
            {
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbo);
            }

            // Saves the caller's viewport so Unbind can restore it with PopAttrib, which is why
            // Bind and Unbind must be paired.
            GL.PushAttrib(AttribMask.ViewportBit);
            GL.Viewport(0, 0, Width, Height);
            // first is true so the fallback skips copying, since nothing has been drawn for target
            // 0 yet.
            SetRenderTarget(0, true);
        }

        public void SetRenderTarget(int target, bool first = false)
        {
            if (fbo == -1)
            {
                // Before switching, copies the Width by Height area at the lower-left of the read
                // buffer into the previous target's texture. For example, moving from target 0 to
                // 1 stores what was drawn so far in texture 0.
                if (!first)
                {
                    GL.BindTexture(TextureTarget.Texture2D, textures[currTarget].GLId);
                    GL.CopyTexImage2D(TextureTarget.Texture2D, 0, alpha ? PixelInternalFormat.Rgba : PixelInternalFormat.Rgb, 0, 0, Width, Height, 0);
                    GL.BindTexture(TextureTarget.Texture2D, 0);
                }

                currTarget = target;
            }
            else
            {
                // Target 2 selects ColorAttachment2, matching the attachment order from
                // AddRenderTarget.
                GL.DrawBuffer(DrawBufferMode.ColorAttachment0 + target);
            }
        }

        public void Unbind()
        {
            GL.PopAttrib();

            if (fbo == -1)
            {
                // Captures the last target's drawing, which no later SetRenderTarget call would
                // copy.
                GL.BindTexture(TextureTarget.Texture2D, textures[currTarget].GLId);
                GL.CopyTexImage2D(TextureTarget.Texture2D, 0, alpha ? PixelInternalFormat.Rgba : PixelInternalFormat.Rgb, 0, 0, Width, Height, 0);
                GL.BindTexture(TextureTarget.Texture2D, 0);
            }
            else
            {
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            }
        }
    }
}
