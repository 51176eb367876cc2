namespace TiltedEngine.WorldObjects.ScriptNodes
{
    /// <summary>
    /// Implement to track events from script shapes.
    /// </summary>
    public interface IScriptShapeEventSubscriber
    {
        /// <summary>
        /// Called each tick for every actor inside the shape, between OnEnter and OnLeave.
        /// </summary>
        void OnUpdate(int ms, WorldActor actor);
        void OnLeave(WorldActor actor);
        void OnEnter(WorldActor actor);
    }
}
