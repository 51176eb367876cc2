/*
 * Turns a joystick into player controls. Update polls the device, maps the stick axes to a
 * dead-zoned direction and the bound buttons to held flags, then derives press flags by comparing
 * each button with the previous call. The properties hold only what the last Update set, so it
 * must run every frame before they are read.
 */
namespace ARPGGame
{
	using OpenTK;
	using System;

	class PlayerJoystickControls : IPlayerControls
	{
		private PlayerJoystickControlBinding binding;
		/// <summary>
		/// This may be null; Update then returns without changing any property.
		/// </summary>
		internal OpenTK.Input.JoystickDevice joystick;

		/// <summary>
		/// These hold each button's state from the previous update, used to detect the rising edge
		/// for its Press property.
		/// </summary>
		private bool attack1LastFrame = false;
		private bool attack2LastFrame = false;
		private bool attack3LastFrame = false;
		private bool attack4LastFrame = false;
		private bool potionLastFrame = false;
		private bool backLastFrame = false;
		private bool infoLastFrame = false;

		#region IPlayerControls

		public IPlayerControlBinding Binding
		{
			get { return binding; }
		}

		public Vector2 Direction
		{
			get;
			private set;
		}
		
		public int RestrictDirections
		{
			get { return binding.RestrictDirections; }
		}

		public bool Attack1
		{
			get;
			private set;
		}

		public bool Attack1Press
		{
			get;
			private set;
		}

		public bool Attack2
		{
			get;
			private set;
		}

		public bool Attack2Press
		{
			get;
			private set;
		}

		public bool Attack3
		{
			get;
			private set;
		}

		public bool Attack3Press
		{
			get;
			private set;
		}

		public bool Attack4
		{
			get;
			private set;
		}

		public bool Attack4Press
		{
			get;
			private set;
		}

		public bool Potion
		{
			get;
			private set;
		}

		public bool PotionPress
		{
			get;
			private set;
		}

		public bool Back
		{
			get;
			private set;
		}

		public bool BackPress
		{
			get;
			private set;
		}

		public bool Info
		{
			get;
			private set;
		}

		public bool InfoPress
		{
			get;
			private set;
		}

		public PlayerJoystickControls(PlayerJoystickControlBinding binding, OpenTK.Input.JoystickDevice joystick)
		{
			this.binding = binding;
			this.joystick = joystick;
			// The binding keeps a back-reference to this controller.
			binding.controller = this;
		}

		public void Update()
		{
			if (null == joystick)
			{
				return;
			}

			// The second axis is negated, which flips the stick's vertical sign before it becomes
			// Direction.
			Vector2 dir = new Vector2(joystick.Axis[0], -joystick.Axis[1]);
			
			// Input longer than 1 is scaled to unit length, e.g. (1,1) to about (0.707,0.707);
			// input shorter than about 0.316 (squared length below 0.1) is zeroed as a dead zone.
			if (dir.LengthSquared > 1.0f)
			{
				dir.Normalize();
			}
			else if (dir.LengthSquared < 0.1f)
			{
				dir.X = dir.Y = 0.0f;
			}

			this.Direction = dir;
			this.Attack1 = joystick.Button[binding.ActionToButton(ControllerAction.Attack1)];
			this.Attack2 = joystick.Button[binding.ActionToButton(ControllerAction.Attack2)];
			this.Attack3 = joystick.Button[binding.ActionToButton(ControllerAction.Attack3)];
			this.Attack4 = joystick.Button[binding.ActionToButton(ControllerAction.Attack4)];
			this.Potion = joystick.Button[binding.ActionToButton(ControllerAction.Potion)];
			this.Back = joystick.Button[binding.ActionToButton(ControllerAction.Back)];
			this.Info = joystick.Button[binding.ActionToButton(ControllerAction.Info)];
			// A Press flag is true only on the update where its button goes from up to down, so it
			// must be computed before the last-frame fields are overwritten below.
			this.Attack1Press = Attack1 && !attack1LastFrame;
			this.Attack2Press = Attack2 && !attack2LastFrame;
			this.Attack3Press = Attack3 && !attack3LastFrame;
			this.Attack4Press = Attack4 && !attack4LastFrame;
			this.PotionPress = Potion && !potionLastFrame;
			this.BackPress = Back && !backLastFrame;
			this.InfoPress = Info && !infoLastFrame;

			attack1LastFrame = Attack1;
			attack2LastFrame = Attack2;
			attack3LastFrame = Attack3;
			attack4LastFrame = Attack4;
			potionLastFrame = Potion;
			backLastFrame = Back;
			infoLastFrame = Info;
		}
		#endregion
	}
}
