namespace PanTilt.Enums {
    /// <summary>
    /// 首页的导航菜单项
    /// </summary>
    public enum EnumNavigateItem:int {
        /// <summary>
        /// 首页
        /// </summary>
        HomePage,

        /// <summary>
        /// 预置位
        /// </summary>
        PresetPage,

        /// <summary>
        /// 配置中心
        /// </summary>
        ConfigPage
    }
}
