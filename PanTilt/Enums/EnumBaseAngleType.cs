namespace PanTilt.Enums {
    /// <summary>
    /// 角度/速度所属的轴
    /// </summary>
    public enum EnumBaseAngleType {
        /// <summary>
        /// 水平
        /// </summary>
        Horizontal = 0,

        /// <summary>
        /// 垂直
        /// </summary>
        Vertical
    }
}
