/*
 * Defines the parameter value types the drivers exchange: numeric ranges with a current value,
 * choice lists, band regions and wavelength tables. Types that implement the empty IBaseParam
 * marker can be handed to OpenCamera. Integer, BandZone and Wavelength do not implement it; they
 * appear inside BandZone and BandROI or as a GetWavelength result.
 */
using System.Collections.Generic;

namespace Cameras
{
    /// <summary>
    /// 相机参数（Cameras.Parms 中的各类型），可传给 Camera.OpenCamera 在打开后应用
    /// </summary>
    public interface IBaseParam
    {
    }
}

namespace Cameras.Parms
{
    /// <summary>整数范围值</summary>
    public class Integer
    {
        /// <summary>
        /// Argument order is max, min, inc, value, unlike SizeRange, which takes inc first. None of
        /// these constructors checks that Value lies between Min and Max.
        /// </summary>
        public Integer(int max, int min, int inc, int value)
        {
            Max = max; Min = min; Inc = inc; Value = value;
        }
        public int Max { get; set; }
        public int Min { get; set; }
        public int Inc { get; set; }
        public int Value { get; set; }
    }

    /// <summary>浮点范围值</summary>
    public abstract class FloatRange : IBaseParam
    {
        /// <summary>
        /// Float ranges carry no increment step.
        /// </summary>
        protected FloatRange(float max, float min, float value)
        {
            Max = max; Min = min; Value = value;
        }
        public float Max { get; set; }
        public float Min { get; set; }
        public float Value { get; set; }
    }

    public class ExposureTime : FloatRange { public ExposureTime(float max, float min, float value) : base(max, min, value) { } }
    public class Gain : FloatRange { public Gain(float max, float min, float value) : base(max, min, value) { } }
    public class AcquisitionFrameRate : FloatRange { public AcquisitionFrameRate(float max, float min, float value) : base(max, min, value) { } }

    /// <summary>采样点数或波段数的范围</summary>
    public abstract class SizeRange : IBaseParam
    {
        /// <summary>
        /// Counts are unsigned here, while Integer and BandZone use int, so moving values between
        /// them needs explicit casts.
        /// </summary>
        protected SizeRange(uint inc, uint max, uint min, uint value)
        {
            Inc = inc; Max = max; Min = min; Value = value;
        }
        public uint Inc { get; set; }
        public uint Max { get; set; }
        public uint Min { get; set; }
        public uint Value { get; set; }
    }

    public class Samples : SizeRange { public Samples(uint inc, uint max, uint min, uint value) : base(inc, max, min, value) { } }
    public class Bands : SizeRange { public Bands(uint inc, uint max, uint min, uint value) : base(inc, max, min, value) { } }

    /// <summary>可选值列表与当前值</summary>
    public abstract class Choice<T> : IBaseParam
    {
        /// <summary>
        /// Items is the list object passed in, not a copy, so later changes to that list show up
        /// here. Value is not checked against Items.
        /// </summary>
        protected Choice(List<T> items, T value)
        {
            Items = items; Value = value;
        }
        public List<T> Items { get; set; }
        public T Value { get; set; }
    }

    /// <summary>
    /// Each subclass fixes the enum, so a parameter's type alone tells which setting it carries.
    /// </summary>
    public class PixelFormat : Choice<EnumPixelFormat> { public PixelFormat(List<EnumPixelFormat> items, EnumPixelFormat value) : base(items, value) { } }
    public class SampleBinning : Choice<EnumBinning> { public SampleBinning(List<EnumBinning> items, EnumBinning value) : base(items, value) { } }
    public class BandBinning : Choice<EnumBinning> { public BandBinning(List<EnumBinning> items, EnumBinning value) : base(items, value) { } }
    public class TriggerMode : Choice<EnumTriggerMode> { public TriggerMode(List<EnumTriggerMode> items, EnumTriggerMode value) : base(items, value) { } }
    public class TriggerActivation : Choice<EnumTriggerActivation> { public TriggerActivation(List<EnumTriggerActivation> items, EnumTriggerActivation value) : base(items, value) { } }
    public class ExposureMode : Choice<EnumExposureMode> { public ExposureMode(List<EnumExposureMode> items, EnumExposureMode value) : base(items, value) { } }
    public class SampleDirection : Choice<EnumDirection> { public SampleDirection(List<EnumDirection> items, EnumDirection value) : base(items, value) { } }
    public class BandDirection : Choice<EnumDirection> { public BandDirection(List<EnumDirection> items, EnumDirection value) : base(items, value) { } }

    /// <summary>一个波段区域：Offset 起始行，Size 行数</summary>
    public class BandZone
    {
        /// <summary>
        /// Index picks one of a camera's regions; the Zenlano driver passes it to SetRoi.
        /// </summary>
        public BandZone(int index, bool enable, Integer offset, Integer size)
        {
            Index = index; Enable = enable; Offset = offset; Size = size;
        }
        public int Index { get; set; }
        public bool Enable { get; set; }
        public Integer Offset { get; set; }
        public Integer Size { get; set; }
    }

    /// <summary>
    /// Holds all regions at once, while the setters take one BandZone at a time.
    /// </summary>
    public class BandROI : IBaseParam
    {
        public BandROI(List<BandZone> bandZones)
        {
            BandZones = bandZones;
        }
        public List<BandZone> BandZones { get; set; }
    }

    /// <summary>Value 当前各波段的波长，Items 传感器各行的波长</summary>
    public class Wavelength
    {
        /// <summary>
        /// Value holds one wavelength per current band, and Items holds one per sensor row.
        /// </summary>
        public Wavelength(float[] value, float[] items)
        {
            Value = value; Items = items;
        }
        public float[] Value { get; set; }
        public float[] Items { get; set; }
    }
}
