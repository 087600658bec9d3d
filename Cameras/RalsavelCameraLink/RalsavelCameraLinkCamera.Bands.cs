/*
 * Implements binning, band-region and wavelength handling for the CameraLink driver. Binning is
 * fixed at 1, and the row window is read and written through cmd.GetROI and cmd.SetROI. As a
 * result, GetWavelength reads back whatever window is currently set.
 */
using Cameras.Parms;

namespace Cameras.RalsavelCameraLink
{
    /// <summary>
    /// 合并、波段区域与波长：相机只支持1倍合并，只有一个由串口命令设置的ROI
    /// </summary>
    public partial class RalsavelCameraLinkCamera
    {
        public override bool SetSampleBinning(EnumBinning binning)
        {
            return binning == EnumBinning.One;
        }

        public override bool SetBandBinning(EnumBinning binning)
        {
            return binning == EnumBinning.One;
        }

        /// <summary>
        /// 起始行与 GetBandROI 相同，相对于配置的波段窗口；未启用时恢复为整个窗口
        /// </summary>
        public override bool SetBandROI(BandZone zone)
        {
            try
            {
                cmd.GetROI(out int x, out _, out int width, out _);
                // The lifted comparison is false when Inf is null, so start becomes 0. For
                // example, BandStart 100 at Binning 2 makes start 200, and an enabled zone with
                // Offset 10 and Size 64 then sets rows 210 to 273.
                int start = Inf?.GetBandNumber(1) > 0 ? inf.GetBandStart(1) : 0;
                // Column offset and width are kept as read. A disabled zone restores the window
                // start with MaxHeight rows.
                cmd.SetROI(x, start + (zone.Enable ? zone.Offset.Value : 0), width, zone.Enable ? zone.Size.Value : MaxHeight);
                if (SyncParamChanged)
                {
                    ParamChanged?.Invoke(EnumParamType.BandROI, EnumParamType.Bands, EnumParamType.Wavelength);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public override Wavelength GetWavelength()
        {
            cmd.GetROI(out _, out int y, out _, out int height);
            return GetWavelength(y, height, 1);
        }
    }
}
