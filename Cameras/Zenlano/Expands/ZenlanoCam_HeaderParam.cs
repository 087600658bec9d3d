//图像头帧结构体
//字段与驱动库版本对应
public struct ZenlanoCam_HeaderParam
{
    /// <summary>
    /// Stored as 32 bits, so it holds a full address only in a 32-bit process.
    /// </summary>
    public uint pImageData;            //相机IMAGE指针
    public uint Moving_Roi_Fid;       //254表示LINE的ROI1的FID
    public uint Moving_Roi_Cid;       //254表示LINE的ROI1的CID
    public uint WinAddrx;             //ROI在IMAGE的起始列
    public uint WinAddry;             //ROI在IMAGE的起始行
    public uint WinWidth;             //ROI在IMAGE的宽度
    public uint WinHeight;            //ROI在IMAGE的高度
    public float SensorTemp;           //当前sensor温度
    public uint AGCEnable;
    public uint AECEnable;
    public uint GainNum;
    public float IntTime;              //返回图像的真实积分时间单位(us)
    public uint Cam_Imx_Mode;
    public uint AutoTemp;
    public float fPIDOutput;           //制冷输出电流mA
    public uint Cmos_Reg_Vsize;
    public uint CameraNo;      //相机编号
    public uint LogicVer;          //逻辑版本号(同固件版本P0-P3PC-Y多少)--P0P1P2P3 Year Month Day 4bit XX均用0填充
}
