namespace FS2XCameras
{
    /// <summary>
    /// 工作方式
    /// </summary>
    public enum EnumWorkingMode
    {
        /// <summary>
        /// 连接方式-电脑相机
        /// 整机方式-自动扫描
        /// </summary>
        CAM_COMPUTER_CAM = 0,
        /// <summary>
        /// 连接方式-电脑相机
        /// 整机方式-扫描整机
        /// </summary>
        CAM_COMPUTER_SCAN = 1,
        /// <summary>
        /// 连接方式-单机
        /// 整机方式-自动扫描
        /// </summary>
        CAM_STANDALONE = 3,
    }
}
