namespace FigSpecCamHelper
{
    /// <summary>
    /// 镜头控制
    /// </summary>
    public class LensHelper
    {
    }
}
