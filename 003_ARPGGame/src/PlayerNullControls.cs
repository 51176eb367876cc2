/*
 * IPlayerControls that never reports input: zero direction, every button and press false, a null
 * binding, and an Update that does nothing.
 */
namespace ARPGGame
{
	using OpenTK;

	class PlayerNullControls : IPlayerControls
	{
		#region IPlayerControls

		public IPlayerControlBinding Binding
		{
			// Callers that read Binding must allow for null here.
			get { return null; }
		}

		public Vector2 Direction
		{
			// With a zero direction, movement code such as the ranger's DoUpdate sets zero
			// velocity.
			get { return Vector2.Zero; }
		}

		public int RestrictDirections
		{
			get { return 0; }
		}

		public bool Attack1
		{
			get { return false; }
		}

		public bool Attack1Press
		{
			get { return false; }
		}

		public bool Attack2
		{
			get { return false; }
		}

		public bool Attack2Press
		{
			get { return false; }
		}

		public bool Attack3
		{
			get { return false; }
		}

		public bool Attack3Press
		{
			get { return false; }
		}
		
		public bool Attack4
		{
			get { return false; }
		}

		public bool Attack4Press
		{
			get { return false; }
		}

		public bool Potion
		{
			get { return false; }
		}

		public bool PotionPress
		{
			get { return false; }
		}

		public bool Back
		{
			get { return false; }
		}

		public bool BackPress
		{
			get { return false; }
		}

		public bool Info
		{
			get { return false; }
		}

		public bool InfoPress
		{
			get { return false; }
		}

		/// <summary>
		/// There is nothing to poll, so calling this every frame has no effect.
		/// </summary>
		public void Update()
		{
		}
		#endregion
	}
}
