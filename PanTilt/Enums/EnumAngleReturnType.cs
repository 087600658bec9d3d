namespace PanTilt.Enums {
    /// <summary>
    /// 角度回传帧（FF addr C5 类型 H L sum）的类型字节
    /// </summary>
    public enum EnumAngleReturnType : byte {
        /// <summary>
        /// 水平角度回传
        /// </summary>
        HorizontalAngle = 0x02
    }
}
