/*
 * Defines the player input abstraction. ControllerAction names the bindable actions, and
 * IPlayerControlBinding reports a name and can rebind one of them. IPlayerControls exposes a
 * direction vector, a held flag and a Press flag for each button, a RestrictDirections count and
 * an Update method.
 */
using System;
using OpenTK;
using OpenTK.Input;

namespace ARPGGame
{
    public enum ControllerAction
    {
        /// <summary>
        /// Numbering starts at 0, so Up through Info take the values 0 through 10 in declaration
        /// order.
        /// </summary>
        Up = 0,
        Down,
        Left,
        Right,
        Attack1,
        Attack2,  
        Attack3,
        Attack4,
        Potion,
        Back,
        Info
    }
           
    public interface IPlayerControlBinding
    {
        String Name { get; }

        bool RebindAction(ControllerAction action);
    }

    public interface IPlayerControls
    {
        IPlayerControlBinding Binding { get; }

        Vector2 Direction { get; }
        bool Attack1 { get; }
        bool Attack1Press { get; }
        bool Attack2 { get; }
        bool Attack2Press { get; }
        bool Attack3 { get; }
        bool Attack3Press { get; }
        bool Attack4 { get; }
        bool Attack4Press { get; }
        bool Potion { get; }
        bool PotionPress { get; }
        bool Back { get; }
        bool BackPress { get; }
        bool Info { get; }
        bool InfoPress { get; }
        int RestrictDirections { get; }

        void Update();
    }
}
