/*
 * Movement directions as single-bit byte values, where each diagonal is the bitwise OR of two
 * basic directions.
 */
namespace PanTilt.Enums {
    /// <summary>
    /// 移动方向
    /// </summary>
    public enum EnumDirection : byte {
        Up = 0b_0000_1000,
        Down = 0b_0001_0000,
        Left = 0b_0000_0100,
        Right = 0b_0000_0010,
        /// <summary>
        /// Up | Left is 0b_0000_1000 | 0b_0000_0100 = 0b_0000_1100 (12).
        /// </summary>
        UpLeft = Up | Left,
        UpRight = Up | Right,
        DownLeft = Down | Left,
        DownRight = Down | Right
    }
}
