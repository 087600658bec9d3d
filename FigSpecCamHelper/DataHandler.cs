namespace FigSpecCamHelper
{
    /// <summary>
    /// 采集数据处理
    /// </summary>
    public class DataHandler
    {
    }
}
