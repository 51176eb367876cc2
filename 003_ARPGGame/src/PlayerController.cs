/*
 * Keyboard input for a player. PlayerKeyboardControls polls the keyboard through a binding that
 * maps each ControllerAction to a key. This produces a normalized movement vector, held flags and
 * one-frame press flags. The binding keeps a back-reference to its controls, set by the controls'
 * constructor, so RebindAction can read the live keyboard. PlayerJoystickControlBinding maps the
 * same actions to button indices and rebinds in the same way from its controller's joystick.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics;
using TiltedEngine;
using TiltedEngine.WorldObjects;

namespace ARPGGame
{
    class PlayerKeyboardControls : IPlayerControls
    {
        PlayerKeyboardControlBinding binding;
        internal KeyboardDevice keyboard;

        public IPlayerControlBinding Binding { get { return binding; } }

        public Vector2 Direction { get; private set; }
        /// <summary>
        /// The keyboard reports zero here, while the joystick binding defaults to 8.
        /// </summary>
        public int RestrictDirections { get { return 0; } }

        public bool Attack1 { get; private set; }
        public bool Attack1Press { get; private set; }
        public bool Attack2 { get; private set; }
        public bool Attack2Press { get; private set; }
        public bool Attack3 { get; private set; }
        public bool Attack3Press { get; private set; }
        public bool Attack4 { get; private set; }
        public bool Attack4Press { get; private set; }
        public bool Potion { get; private set; }
        public bool PotionPress { get; private set; }
        public bool Back { get; private set; }
        public bool BackPress { get; private set; }
        public bool Info { get; private set; }
        public bool InfoPress { get; private set; }

        /// <summary>
        /// Held state from the previous Update, used to detect the frame a button goes down.
        /// </summary>
        bool attack1LastFrame;
        bool attack2LastFrame;
        bool attack3LastFrame;
        bool attack4LastFrame;

        bool potionLastFrame;
        bool backLastFrame;
        bool infoLastFrame;

        public PlayerKeyboardControls(PlayerKeyboardControlBinding binding, KeyboardDevice keyboard)
        {
            this.binding = binding;
            this.keyboard = keyboard;

            // RebindAction depends on this link, so the binding must be handed to a controls
            // instance before rebinding.
            binding.controller = this;
        }

        /// <summary>
        /// Call exactly once per frame. The press flags compare against the stored last-frame
        /// state, so a second call in the same frame clears them.
        /// </summary>
        public void Update()
        {
            Vector2 dir = new Vector2();
            // Up is -Y, down is +Y.
            if (keyboard[binding.ActionToKey(ControllerAction.Up)])
                dir.Y += -1;
            if (keyboard[binding.ActionToKey(ControllerAction.Down)])
                dir.Y += 1;
            if (keyboard[binding.ActionToKey(ControllerAction.Left)])
                dir.X += -1;
            if (keyboard[binding.ActionToKey(ControllerAction.Right)])
                dir.X += 1;

            // Opposite keys cancel to zero, which is left unnormalized to avoid NaN. Diagonals are
            // scaled to unit length, so W+D becomes about (0.707, -0.707).
            if (dir.LengthSquared > 0)
                dir.Normalize();

            Direction = dir;

            Attack1 = keyboard[binding.ActionToKey(ControllerAction.Attack1)];
            Attack2 = keyboard[binding.ActionToKey(ControllerAction.Attack2)];
            Attack3 = keyboard[binding.ActionToKey(ControllerAction.Attack3)];
            Attack4 = keyboard[binding.ActionToKey(ControllerAction.Attack4)];

            Potion = keyboard[binding.ActionToKey(ControllerAction.Potion)];
            Back = keyboard[binding.ActionToKey(ControllerAction.Back)];
            Info = keyboard[binding.ActionToKey(ControllerAction.Info)];

            // A press flag is true only on the frame its key goes from up to down.
            Attack1Press = Attack1 && !attack1LastFrame;
            Attack2Press = Attack2 && !attack2LastFrame;
            Attack3Press = Attack3 && !attack3LastFrame;
            Attack4Press = Attack4 && !attack4LastFrame;

            PotionPress = Potion && !potionLastFrame;
            BackPress = Back && !backLastFrame;
            InfoPress = Info && !infoLastFrame;

            // Saved after the press flags are computed, so they still see last frame's state.
            attack1LastFrame = Attack1;
            attack2LastFrame = Attack2;
            attack3LastFrame = Attack3;
            attack4LastFrame = Attack4;

            potionLastFrame = Potion;
            backLastFrame = Back;
            infoLastFrame = Info;
        }
    }

    public class PlayerKeyboardControlBinding : IPlayerControlBinding
    {
        Dictionary<ControllerAction, Key> keyBindings;

        internal PlayerKeyboardControls controller;

        public string Name { get { return "o.keyboard"; } }

        public PlayerKeyboardControlBinding()
        {
            // Escape is the default Back key and is also excluded from rebinding.
            const Key EXIT_KEY = Key.Escape;

            keyBindings = new Dictionary<ControllerAction, Key>()
            {
                { ControllerAction.Up, Key.W },
                { ControllerAction.Left, Key.A },
                { ControllerAction.Down, Key.S },
                { ControllerAction.Right, Key.D },

                { ControllerAction.Attack1, Key.Up },
                { ControllerAction.Attack2, Key.Left },
                { ControllerAction.Attack3, Key.Right },
                { ControllerAction.Attack4, Key.Down },
                { ControllerAction.Potion, Key.F },
                { ControllerAction.Info, Key.Tab },
                { ControllerAction.Back, EXIT_KEY },
            };
        }

        /// <summary>
        /// The Dictionary indexer throws KeyNotFoundException for any action without an entry.
        /// </summary>
        public Key ActionToKey(ControllerAction action)
        {
            return keyBindings[action];
        }

        /// <summary>
        /// Binds the first held key other than Escape, in Key enum order, and returns true. If
        /// nothing is held it returns false and changes nothing, so callers poll until a key goes
        /// down. It does not check whether another action already uses that key.
        /// </summary>
        public bool RebindAction(ControllerAction action)
        {
            if (controller.keyboard == null)
                return false;
            Key exitKey = Key.Escape;
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (key != exitKey && controller.keyboard[key])
                {
                    keyBindings[action] = key;
                    return true;
                }
            }
            return false;
        }

        public void SetBinding(ControllerAction action, Key key)
        {
            // Overwrites or adds the entry without checking for keys shared with other actions.
            keyBindings[action] = key;
        }
    }

    public class PlayerJoystickControlBinding : IPlayerControlBinding
    {
        Dictionary<ControllerAction, int> buttonBindings;       

        internal PlayerJoystickControls controller;

        public string Name { get { return "o.joystick"; } }

        public int RestrictDirections;

        public PlayerJoystickControlBinding()
        {
            // Movement actions have no button entries by default, so ActionToButton throws for
            // them.
            buttonBindings = new Dictionary<ControllerAction, int>()
            {
                { ControllerAction.Attack1, 0 },
                { ControllerAction.Attack2, 2 },
                { ControllerAction.Attack3, 1 },
                { ControllerAction.Attack4, 3 },
                { ControllerAction.Potion, 4 },
                { ControllerAction.Info, 6 },
                { ControllerAction.Back, 7 },
            };

            RestrictDirections = 8;
        }

        public int ActionToButton(ControllerAction action)
        {
            return buttonBindings[action];
        }

        /// <summary>
        /// Binds the lowest-index pressed button. It returns false without changes when there is no
        /// joystick or no button is down.
        /// </summary>
        public bool RebindAction(ControllerAction action)
        {
            if (controller.joystick == null)
                return false;
            int buttons = controller.joystick.Button.Count;

            for (int i = 0; i < buttons; i++)
            {
                if (controller.joystick.Button[i])
                {
                    buttonBindings[action] = i;
                    return true;
                }
            }
            return false;
        }

        public void SetBinding(ControllerAction action, int button)
        {
            buttonBindings[action] = button;
        }
    }
}
