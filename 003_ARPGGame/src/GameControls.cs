using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OpenTK;
using OpenTK.Input;

namespace ARPGGame
{
    /// <summary>
    /// Input for one frame: the mouse, the menu keys, the typed characters and the controls of
    /// the four players. Every Press flag is true only on the frame the key or button went down.
    /// </summary>
    public class GameControls
    {
        public IPlayerControls[] PlayerControls = new IPlayerControls[4];

        public Point MousePos;
        public bool MouseBtn;
        /// <summary>
        /// Menus clear it once a widget has taken the click.
        /// </summary>
        public bool MouseBtnPress;
        public int MouseWheelDelta;

        public bool BackPress, EnterPress, ChatPress, InfoPress;
        public bool UpPress, DownPress, LeftPress, RightPress;

        /// <summary>
        /// Characters typed this frame; 0 stands for backspace.
        /// </summary>
        public List<char> TypedChars = new List<char>();

        private GameWindow window;
        private List<char> typed = new List<char>();
        private HashSet<Key> keysDown = new HashSet<Key>();
        private bool mouseClicked;
        private int wheelLastFrame;
        private Vector2 dirLastFrame;

        public GameControls(GameWindow window)
        {
            this.window = window;
            window.KeyPress += (s, e) => typed.Add(e.KeyChar);
            window.Keyboard.KeyDown += (s, e) =>
            {
                keysDown.Add(e.Key);
                if (e.Key == Key.BackSpace)
                    typed.Add((char)0);
            };
            // Downs are caught as events, so a click shorter than a frame still counts.
            window.MouseDown += (s, e) => mouseClicked |= e.Button == MouseButton.Left;
            Refresh();
        }

        /// <summary>
        /// Builds the player controls from the window's bindings; the connected gamepads (OpenTK
        /// lists empty slots too) are handed out in order to the players bound to one, and a
        /// player without a pad gets none.
        /// </summary>
        public void Refresh()
        {
            List<JoystickDevice> pads = window.Joysticks.Where(j => j.Axis.Count >= 2).ToList();
            int pad = 0;
            for (int i = 0; i < PlayerControls.Length; i++)
            {
                var keyboard = ARPGGame.Instance.ControlBindings[i] as PlayerKeyboardControlBinding;
                if (keyboard != null)
                    PlayerControls[i] = new PlayerKeyboardControls(keyboard, window.Keyboard);
                else
                    PlayerControls[i] = new PlayerJoystickControls((PlayerJoystickControlBinding)ARPGGame.Instance.ControlBindings[i],
                        pad < pads.Count ? pads[pad++] : null);
            }
        }

        /// <summary>
        /// Call once per frame. While inactive (the console is open) no press or character gets
        /// through.
        /// </summary>
        public void Update(bool active)
        {
            Vector2 dir = Vector2.Zero;
            bool playerBack = false, playerInfo = false, padEnter = false;
            foreach (IPlayerControls c in PlayerControls)
            {
                c.Update();
                dir += c.Direction;
                playerBack |= c.BackPress;
                playerInfo |= c.InfoPress;
                padEnter |= c is PlayerJoystickControls && c.Attack1Press;
            }

            MousePos = new Point(window.Mouse.X, window.Mouse.Y);
            MouseBtn = active && window.Mouse[MouseButton.Left];
            MouseBtnPress = active && mouseClicked;
            MouseWheelDelta = active ? window.Mouse.Wheel - wheelLastFrame : 0;

            BackPress = active && (keysDown.Contains(Key.Escape) || playerBack);
            EnterPress = active && (keysDown.Contains(Key.Enter) || keysDown.Contains(Key.KeypadEnter) || padEnter);
            ChatPress = active && (keysDown.Contains(Key.Enter) || keysDown.Contains(Key.KeypadEnter));
            InfoPress = active && playerInfo;
            // The arrow keys and any player's direction move through menus.
            UpPress = active && (keysDown.Contains(Key.Up) || (dir.Y < -0.5f && dirLastFrame.Y >= -0.5f));
            DownPress = active && (keysDown.Contains(Key.Down) || (dir.Y > 0.5f && dirLastFrame.Y <= 0.5f));
            LeftPress = active && (keysDown.Contains(Key.Left) || (dir.X < -0.5f && dirLastFrame.X >= -0.5f));
            RightPress = active && (keysDown.Contains(Key.Right) || (dir.X > 0.5f && dirLastFrame.X <= 0.5f));

            TypedChars.Clear();
            if (active)
                TypedChars.AddRange(typed);
            typed.Clear();
            keysDown.Clear();

            mouseClicked = false;
            wheelLastFrame = window.Mouse.Wheel;
            dirLastFrame = dir;
        }
    }
}
