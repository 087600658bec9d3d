using PanTilt.Enums;

namespace PanTilt.Entities
{
    /// <summary>
    /// 速度模式
    /// </summary>
    public class MoveWithSpeed
    {
        /// <summary>
        /// 方向
        /// </summary>
        public EnumDirection Direction { get; set; }

        /// <summary>
        /// 水平速度
        /// </summary>
        public double H_Speed { get; set; }

        /// <summary>
        /// 垂直速度
        /// </summary>
        public double V_Speed { get; set; }
    }
}
