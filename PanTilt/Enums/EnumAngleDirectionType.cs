namespace PanTilt.Enums {
    /// <summary>
    /// 移动模式的角度方向类型（MoveInMode.DirectionType）
    /// </summary>
    public enum EnumAngleDirectionType {
        /// <summary>
        /// 水平方向
        /// </summary>
        Horizontal = 0,

        /// <summary>
        /// 垂直方向
        /// </summary>
        Vertical
    }
}
