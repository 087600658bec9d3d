/*
 * Implements binning, band-region and wavelength handling for the Zenlano driver by forwarding to
 * the camera object. A successful band binning or region change clears the cached zones list. When
 * SyncParamChanged is set, each successful change raises ParamChanged naming the settings it
 * affects.
 */
using Cameras.Parms;

namespace Cameras.Zenlano
{
    /// <summary>
    /// 合并、波段区域与波长
    /// </summary>
    public partial class ZenlanoCamera
    {
        public override bool SetSampleBinning(EnumBinning binning)
        {
            // Only width-related parameters are reported, and the zone cache is kept.
            var state = camera.SetSampleBinning(binning);
            if (state && SyncParamChanged)
            {
                this.ParamChanged?.Invoke(EnumParamType.SampleBinning, EnumParamType.Samples);
            }
            return state;
        }

        /// <summary>
        /// 区域按传感器行保存，合并后行数变化，缓存的区域需重新读取
        /// </summary>
        public override bool SetBandBinning(EnumBinning binning)
        {
            var state = camera.SetBandBinning(binning);
            if (state)
            {
                zones.Clear();
                if (SyncParamChanged)
                {
                    this.ParamChanged?.Invoke(EnumParamType.BandBinning, EnumParamType.Bands, EnumParamType.BandROI, EnumParamType.Wavelength);
                }
            }
            return state;
        }

        /// <summary>
        /// 按 GetBandROI 读出的形式写入区域；未启用的区域恢复为整个波段窗口
        /// </summary>
        public override bool SetBandROI(BandZone zone)
        {
            camera.GetHeightMax(out int top, out int height, out _, out _);
            // A disabled zone is written as not enabled, with the window top and height from
            // GetHeightMax; its Offset and Size are ignored.
            var state = zone.Enable
                ? camera.SetRoi(zone.Index, true, zone.Offset.Value, zone.Size.Value)
                : camera.SetRoi(zone.Index, false, top, height);
            if (state)
            {
                zones.Clear();
                if (SyncParamChanged)
                {
                    this.ParamChanged?.Invoke(EnumParamType.BandROI, EnumParamType.Bands, EnumParamType.Wavelength);
                }
            }
            return state;
        }

        public override Wavelength GetWavelength()
        {
            camera.GetBandBinning(out EnumBinning binning);
            camera.GetVRoi(out int top, out int height);
            // The VRoi top is in binned rows, and multiplying by the factor gives the sensor row.
            // For example, binning Two with top 50 and height 100 calls GetWavelength(100, 100,
            // 2).
            return GetWavelength(top * (int)binning, height, (int)binning);
        }
    }
}
