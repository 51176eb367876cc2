namespace TiltedEngine.WorldObjects.ScriptNodes
{
    /// <summary>
    /// Script node that can be started, optionally looping, and stopped.
    /// </summary>
    public interface IPlayableScriptNode
    {
        void Play(WorldNode node, bool looping);
        void Stop(WorldNode node);
    }
}
