using PanTilt.Enums;

namespace PanTilt.Entities
{
    /// <summary>
    /// 移动模式
    /// </summary>
    public class MoveInMode
    {
        /// <summary>
        /// AngleInfoItem defaults to axis type 0, which is horizontal.
        /// </summary>
        public EnumAngleDirectionType DirectionType { get; set; }

        /// <summary>
        /// Angle Angle
        /// </summary>
        public BaseAngleInfo AngleInfoItem { get; set; } = new BaseAngleInfo();
    }
}
