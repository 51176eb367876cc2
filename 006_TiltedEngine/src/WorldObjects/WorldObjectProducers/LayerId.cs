namespace TiltedEngine.WorldObjects.WorldObjectProducers
{
    /// <summary>
    /// Fixed draw layers of engine objects; higher layers are drawn later.
    /// </summary>
    public enum LayerId
    {
        ScriptNode = 1000
    }
}
