namespace FigSpecCamModel.Enums
{
    /// <summary>
    /// 界面需要刷新的属性类型
    /// </summary>
    public enum E_PropertyType
    {
        Limit,
        Wavelength,
        ROI,
        LineZone,
        Spectrum,
    }

    /// <summary>
    /// 相机参数变化后通知界面刷新
    /// </summary>
    public delegate void PropertyChangedHandler(E_PropertyType type, object value);
}
