namespace TiltedEngine.WorldObjects.ScriptNodes
{
    /// <summary>
    /// One editable parameter of a script node. Value is boxed, and its runtime type depends on the
    /// parameter kind.
    /// </summary>
    public interface IScriptNodeParameter
    {
        string Name { get; }
        object Value { get; set; }
    }
}
