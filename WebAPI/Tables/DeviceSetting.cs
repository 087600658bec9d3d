/*
 * Device configuration records. Each concrete setting fixes its EnumDeviceSettingType and a
 * version number in its constructor through the abstract base, and otherwise holds plain settable
 * properties. CustomCaliber and FitItem are value holders, used in lists by the caliber and
 * wavelength settings.
 */
using System;
using System.Collections.Generic;
using WebAPI.Enums;

namespace WebAPI.Tables
{
    public abstract class DeviceSetting
    {
        /// <summary>
        /// Readonly and set only by the protected constructor, so each subclass decides its own
        /// type and version once.
        /// </summary>
        public readonly EnumDeviceSettingType Type;
        public readonly int VersionCode;

        protected DeviceSetting(EnumDeviceSettingType type, int versionCode)
        {
            Type = type;
            VersionCode = versionCode;
        }
    }

    /// <summary>
    /// Caliber settings of type CaliberInfo at version 1; CustomeCalibers holds a list of calibers
    /// alongside four single named ones.
    /// </summary>
    public class DeviceSettingCaliberInfo : DeviceSetting
    {
        #region V1
        //V1
        public DeviceSettingCaliberInfo() : base(EnumDeviceSettingType.CaliberInfo, 1)
        {
        }
        //CustomCaliber
        public List<CustomCaliber> CustomeCalibers { get; set; }

        public float PreviewPositionX { get; set; }

        public float PreviewPositionY { get; set; }

        public float PreviewPositionZ { get; set; }

        public CustomCaliber BlackCaliber { get; set; }

        public CustomCaliber WhiteCaliber { get; set; }

        public CustomCaliber CalibrationCaliber { get; set; }

        public CustomCaliber VerifyCaliber { get; set; }

        public float InternalWhiteStart { get; set; }

        public float InternalWhiteEnd { get; set; }

        public float PixelPitch { get; set; }

        public float Pitch { get; set; }

        public short MotorDelay { get; set; }

        public char MotorDirection { get; set; }

        public short MotorSubdivision { get; set; }

        public short MotorMeasureSpeed { get; set; }

        public short MotorRestSpeed { get; set; }

        public short MotorZeroSpeed { get; set; }

        public short MotorOutZeroSpeed { get; set; }

        public short MotorAcceleration { get; set; }

        public short MotorDeceleration { get; set; }

        public float MotorMaxSpeed { get; set; }
        #endregion
        #region V2
        #endregion
        #region V3
        #endregion
    }
    /// <summary>
    /// A named segment from a start point to an end point, each given as X, Y and Z floats.
    /// </summary>
    public class CustomCaliber
    {
        public string Name { get; set; }
        public float StartX { get; set; }
        public float StartY { get; set; }
        public float StartZ { get; set; }
        public float EndX { get; set; }
        public float EndY { get; set; }
        public float EndZ { get; set; }
    }

    /// <summary>
    /// Settings of type FixedWaveLengthInfo at version 1, holding only a list of wavelengths.
    /// </summary>
    public class DeviceSettingFixedWaveLength : DeviceSetting
    {
        #region V1
        //V1
        #endregion
        public DeviceSettingFixedWaveLength() : base(EnumDeviceSettingType.FixedWaveLengthInfo, 1)
        {
        }
        //FixedWaveLengths
        public List<float> FixedWaveLengths{ get; set; }
        #region V2
        #endregion
        #region V3
        #endregion
    }

    /// <summary>
    /// Wavelength settings of type WaveLengthInfo; members are grouped as V1 and V2, and the
    /// constructor passes version 1.
    /// </summary>
    public class DeviceSettingWaveLengthInfo : DeviceSetting
    {
        #region V1
        public string CameraSn { get; set; }

        public string InstrumentSn { get; set; }

        public char Binning { get; set; }

        public int Bands { get; set; }

        public float A { get; set; }

        public float B { get; set; }

        public float C { get; set; }

        public float D { get; set; }

        public float E { get; set; }

        public float R2 { get; set; }

        public List<FitItem> FitItems { get; set; }
        #endregion
        public DeviceSettingWaveLengthInfo() : base(EnumDeviceSettingType.WaveLengthInfo, 1)
        {
        }
        #region V2
        /// <summary>
        /// ReverseX and ReverseY are bytes, and the band fields are unsigned 16-bit, so BandStart
        /// and BandNumber range from 0 to 65535.
        /// </summary>
        public byte ReverseX { get; set; }

        public byte ReverseY { get; set; }

        public ushort BandStart { get; set; }

        public ushort BandNumber { get; set; }
        #endregion
        #region V3
        #endregion
    }

    /// <summary>
    /// One wavelength paired with a Pixel value, as held in the FitItems list.
    /// </summary>
    public class FitItem
    {
        public float WaveLength { get; set; }

        public float Pixel { get; set; }
    }
}
