// Stands in for OpenTK's GLControl (a WinForms control with an OpenGL context), which OpenTK 2.0.0
// does not hold. Only the members the editor uses.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Platform;

namespace OpenTK
{
	/// <summary>
	/// A control that renders with OpenGL. Its context is made, and made current, when the handle
	/// is created, so it exists before the Load event.
	/// </summary>
	public class GLControl : UserControl
	{
		IGraphicsContext context;
		IWindowInfo windowInfo;
		bool vsync = true;

		public GLControl()
		{
			SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			DoubleBuffered = false;
		}

		/// <summary>
		/// Kept until the context exists (the designer sets it before the handle is created).
		/// </summary>
		public bool VSync
		{
			get { return vsync; }
			set
			{
				vsync = value;
				if (context != null)
					context.SwapInterval = value ? 1 : 0;
			}
		}

		public void MakeCurrent()
		{
			context.MakeCurrent(windowInfo);
		}

		public void SwapBuffers()
		{
			context.SwapBuffers();
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			if (Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				windowInfo = Utilities.CreateWindowsWindowInfo(Handle);
			}
			else
			{
				// Mono's WinForms on X11 keeps its display connection in private static fields.
				Type xplatUI = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
				BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Static;
				IntPtr display = (IntPtr)xplatUI.GetField("DisplayHandle", flags).GetValue(null);
				IntPtr root = (IntPtr)xplatUI.GetField("RootWindow", flags).GetValue(null);
				int screen = (int)xplatUI.GetField("ScreenNo", flags).GetValue(null);

				int[] attributes = { GLX_RGBA, GLX_DOUBLEBUFFER, GLX_DEPTH_SIZE, 24, 0 };
				IntPtr visualInfo = glXChooseVisual(display, screen, attributes);
				if (visualInfo == IntPtr.Zero)
					throw new GraphicsModeException("No GLX visual with RGBA, double buffering and a 24-bit depth buffer.");

				windowInfo = Utilities.CreateX11WindowInfo(display, screen, Handle, root, visualInfo);
			}

			context = new GraphicsContext(GraphicsMode.Default, windowInfo);
			context.MakeCurrent(windowInfo);
			context.LoadAll();
			context.SwapInterval = vsync ? 1 : 0;

			base.OnHandleCreated(e);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			if (context != null)
			{
				context.Dispose();
				context = null;
			}
			if (windowInfo != null)
			{
				windowInfo.Dispose();
				windowInfo = null;
			}
			base.OnHandleDestroyed(e);
		}

		protected override void OnResize(EventArgs e)
		{
			if (context != null)
				context.Update(windowInfo);
			base.OnResize(e);
		}

		const int GLX_RGBA = 4;
		const int GLX_DOUBLEBUFFER = 5;
		const int GLX_DEPTH_SIZE = 12;

		[DllImport("libGL.so.1")]
		static extern IntPtr glXChooseVisual(IntPtr display, int screen, int[] attributes);
	}
}
