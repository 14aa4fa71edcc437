/*
 * Platform hook for forcing landscape or freeing orientation, reading the current orientation, and
 * getting a display coefficient.
 */
namespace RendaVel.Interface
{
    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        Portrait
    }

    public interface IOrientationHelper
    {
        void ForceLandscape();
        void FreeOrientation();
        double getDisplayCoef ();

        DeviceOrientations GetOrientation();
    }
}
