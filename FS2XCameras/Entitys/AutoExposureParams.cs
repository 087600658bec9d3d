/*
 * Declares an empty internal class with no members or behavior.
 */
namespace FS2XCameras.Entitys
{
    internal class AutoExposureParams
    {
    }
}
