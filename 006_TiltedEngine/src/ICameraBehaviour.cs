/*
 * Contract for per-step camera logic, given an int ms and the Camera.
 */
namespace TiltedEngine
{
    public interface ICameraBehaviour
    {
        void Update(int ms, Camera camera);
    }
}
