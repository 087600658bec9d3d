/*
 * Plain settable properties describing one device record; device_code is the only numeric field
 * and the rest are text.
 */
namespace WebAPI.Tables
{
    public class WebDeviceInfo
    {
        public string uid { get; set; }
        public string internal_number { get; set; }
        public string chip_sn { get; set; }
        public int device_code { get; set; }
        public string create_user_id { get; set; }
        public string create_user_name { get; set; }
    }
}
