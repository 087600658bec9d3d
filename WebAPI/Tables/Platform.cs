namespace WebAPI.Tables
{
    /// <summary>
    /// 平台定义
    /// </summary>
    public class Platform : BaseModel
    {
        public string name
        {
            get;
            set;
        }

        /// <summary>
        /// 1, "web前端", 0   2, "程序后端", 0  3, "插件螺蛳粉", 0
        /// 4, "windows系统", 0  5, "osx系统", 0  6, "linux系统", 0 
        /// 7.android手机 8.android平板 9 Android电视 10 Android手表 11 Android车载  12 ios手机 13 ios平板
        /// </summary>
        public int code
        {
            get;
            set;
        }
    }
}
