namespace PanTilt.Enums {
    /// <summary>
    /// 云台的工作状态
    /// </summary>
    public enum EnumWorkMode : byte {
        /// <summary>
        /// 云台开机完毕，进入就绪状态
        /// </summary>
        常规正常模式 = 0x00,

        /// <summary>
        /// 云台自检中
        /// </summary>
        云台自检中,

        /// <summary>
        /// 区域扫描进行中
        /// </summary>
        区域扫描进行中,

        /// <summary>
        /// 区域扫描暂停中
        /// </summary>
        区域扫描暂停中,

        /// <summary>
        /// 区域扫描恢复中
        /// </summary>
        区域扫描恢复中,

        /// <summary>
        /// 区域扫描关闭中
        /// </summary>
        区域扫描关闭中,

        /// <summary>
        /// 预置位扫描中
        /// </summary>
        预置位扫描中,

        /// <summary>
        /// 预置位扫描暂停中
        /// </summary>
        预置位扫描暂停中,

        /// <summary>
        /// 预置位扫描恢复中
        /// </summary>
        预置位扫描恢复中,

        /// <summary>
        /// 预置位扫描关闭中
        /// </summary>
        预置位扫描关闭中,

        /// <summary>
        /// 水平电压采集中
        /// </summary>
        水平电压采集中 = 0x10,

        /// <summary>
        /// 垂直电压采集中
        /// </summary>
        垂直电压采集中,

        /// <summary>
        /// 水平垂直电压采集中
        /// </summary>
        水平垂直电压采集中,

        /// <summary>
        /// 水平位置更新出错
        /// </summary>
        水平位置更新出错,

        /// <summary>
        /// 垂直位置更新出错
        /// </summary>
        垂直位置更新出错,

        /// <summary>
        /// 水平垂直位置更新出错
        /// </summary>
        水平垂直位置更新出错,

        /// <summary>
        /// 电机低温无法转动
        /// </summary>
        电机低温无法转动,

        /// <summary>
        /// 水平电机低温故障
        /// </summary>
        水平电机低温故障 = 0xfa,

        /// <summary>
        /// 垂直电机低温故障
        /// </summary>
        垂直电机低温故障,

        /// <summary>
        /// 水平电机故障无法转动
        /// </summary>
        水平电机故障无法转动,

        /// <summary>
        /// 垂直电机故障无法转动
        /// </summary>
        垂直电机故障无法转动,

        /// <summary>
        /// 所有电机故障无法转动
        /// </summary>
        所有电机故障无法转动
    }
}
