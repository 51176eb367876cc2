/*
 * Declares a predicate type that takes a world object and returns true or false.
 */
namespace TiltedEngine.WorldObjects.ScriptNodes
{
    public delegate bool WorldObjectParamValidity(WorldObject obj);
}
