/*
 * Wraps a single angle with its axis type and its byte form.
 */
namespace PanTilt.Entities
{
    public class SetAngleReturnInfo
    {
        public BaseAngleInfo AngleInfo { get; set; } = new BaseAngleInfo();
    }
}
