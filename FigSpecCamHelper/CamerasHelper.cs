using System;

namespace FigSpecCamHelper
{
    /// <summary>
    /// 所有相机服务共用的状态
    /// </summary>
    public static class CamerasHelper
    {
        /// <summary>
        /// 任一相机连接状态变化
        /// </summary>
        public static Action AllCameraConnectedStatusChange;

        /// <summary>
        /// 界面当前选中的相机服务
        /// </summary>
        public static CameraService CameraServiceSelected { get; set; }
    }
}
