using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Input;
using TiltedEngine.Networking;

namespace ARPGGame
{
    /// <summary>
    /// The game window. It holds the options OptionsMenu saves to ../config.xml, reads them back
    /// at start, and runs the GameBase once per frame.
    /// </summary>
    public class ARPGGame : GameWindow
    {
        public const string ConfigFile = "../config.xml";

        public static ARPGGame Instance;

        public string Username;
        public bool HideCursor;
        public IPlayerControlBinding[] ControlBindings;
        public float timeScale = 1f;
        public GameBase game;

        private string assetPath;
        private StartParameters start;
        private XElement options;
        private double timeLeft;

        public ARPGGame(string assetPath, StartParameters start)
            : base(1280, 720, GraphicsMode.Default, "ARPG")
        {
            Instance = this;
            this.assetPath = assetPath;
            this.start = start;

            // Player 1 plays on the keyboard and the others on gamepads until the options say
            // otherwise.
            ControlBindings = new IPlayerControlBinding[] { new PlayerKeyboardControlBinding(),
                new PlayerJoystickControlBinding(), new PlayerJoystickControlBinding(), new PlayerJoystickControlBinding() };
            LoadOptions();
        }

        /// <summary>
        /// Reads ../config.xml in the shape OptionsMenu.SaveOptions writes it. Window, name and
        /// controls are applied here; GameBase reads the rest through GetOption.
        /// </summary>
        public void LoadOptions()
        {
            if (!File.Exists(ConfigFile))
                return;
            options = XDocument.Load(ConfigFile).Root;

            Username = GetOption<string>("Game/Username", null);
            HideCursor = GetOption("Game/HideCursor", false);
            VSync = GetOption("Graphics/VSync", true) ? VSyncMode.On : VSyncMode.Off;
            ClientSize = new Size(GetOption("Graphics/Resolution/Width", Width), GetOption("Graphics/Resolution/Height", Height));
            if (GetOption("Graphics/Resolution/Fullscreen", false))
                WindowState = WindowState.Fullscreen;

            for (int i = 0; i < ControlBindings.Length; i++)
            {
                XElement player = options.Element("Controls")?.Element("Player" + (i + 1));
                if (player == null)
                    continue;

                XElement keyboard = player.Element("Keyboard");
                if (keyboard != null)
                {
                    var binding = new PlayerKeyboardControlBinding();
                    foreach (XElement action in keyboard.Elements())
                        binding.SetBinding(ParseEnum<ControllerAction>(action.Name.LocalName), ParseEnum<Key>(action.Value));
                    ControlBindings[i] = binding;
                }
                else
                {
                    var binding = new PlayerJoystickControlBinding();
                    foreach (XElement action in player.Element("Joystick").Elements())
                    {
                        if (action.Name == "RestrictDirections")
                            binding.RestrictDirections = int.Parse(action.Value);
                        else
                            binding.SetBinding(ParseEnum<ControllerAction>(action.Name.LocalName), int.Parse(action.Value));
                    }
                    ControlBindings[i] = binding;
                }
            }
        }

        /// <summary>
        /// A saved option by its element path, e.g. "Sound/MusicVolume", or the fallback when the
        /// file or the element is missing.
        /// </summary>
        public T GetOption<T>(string path, T fallback)
        {
            XElement e = options;
            foreach (string name in path.Split('/'))
                e = e?.Element(name);
            return e == null ? fallback : (T)Convert.ChangeType(e.Value, typeof(T), CultureInfo.InvariantCulture);
        }

        private static T ParseEnum<T>(string name)
        {
            return (T)Enum.Parse(typeof(T), name);
        }

        public void RefreshControls()
        {
            game.Controls.Refresh();
        }

        protected override void OnLoad(EventArgs e)
        {
            GL.Enable(EnableCap.Blend);
            game = new GameBase(this, assetPath, start);
            OnResize(e);
        }

        protected override void OnResize(EventArgs e)
        {
            // Drawing is in pixels with the origin at the top left.
            GL.Viewport(0, 0, Width, Height);
            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            GL.Ortho(0, Width, Height, 0, -1, 100);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.LoadIdentity();

            if (game != null)
                game.Resize();
        }

        protected override void OnRenderFrame(FrameEventArgs e)
        {
            // Whole milliseconds are handed on and the rest is kept for the next frame; a long
            // stall, such as loading a level, counts as at most 100 ms.
            timeLeft += e.Time * 1000 * timeScale;
            int ms = (int)timeLeft;
            timeLeft -= ms;
            ms = Math.Min(ms, 100);

            game.Update(ms);
            game.Draw(ms);
            CursorVisible = !(HideCursor && game.HideMouse);

            SwapBuffers();
        }

        protected override void OnUnload(EventArgs e)
        {
            Network.ShutDown();
            SteamManager.Shutdown();
        }
    }
}
