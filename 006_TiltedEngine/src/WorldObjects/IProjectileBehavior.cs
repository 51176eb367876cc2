using FarseerPhysics.Dynamics;

namespace TiltedEngine.WorldObjects
{
    /// <summary>
    /// Implement to add a behaviour to a projectile.
    /// Behaviours specify appearance, animation, movement logic and interaction.
    /// </summary>
    public interface IProjectileBehavior
    {
        /// <summary>
        /// Sets up the behaviour for its projectile, given the object that fired it.
        /// </summary>
        void Initialize(WorldProjectile projectile, WorldObject owner);
        /// <summary>
        /// Runs each tick with the projectile's physics body.
        /// </summary>
        bool Update(int ms, WorldProjectile projectile, Body body);
        void OnDestroy(WorldNodeLeaf worldNode);
    }
}
