/*
 * Collects bit flags and enumeration values passed to and from the native library, stored as plain
 * constants.
 */
namespace MvFGCtrlC.NET
{
    public class CParamDefine
    {
        /// <summary>
        /// The three IFCONFIG configuration bits are distinct and can be ORed, e.g. DHCP |
        /// PERSISTENT = 0b011 = 3.
        /// </summary>
        public const long MV_FG_GEV_IFCONFIG_LLA_BIT = 0b100;//!<自动内网IP配置位 0100
        public const long MV_FG_GEV_IFCONFIG_DHCP_BIT = 0b010;//!<DHCP配置位 0010
        public const long MV_FG_GEV_IFCONFIG_PERSISTENT_BIT = 0b001;//!<永久配置位 0001
        /// <summary>
        /// Declared long because 0x80000000 exceeds Int32.MaxValue.
        /// </summary>
        public const long MV_FG_GEV_IFCONFIG_PR_BIT = 0x80000000;//!<配置成功指示位
        public const long MV_FG_GEV_IFCONFIG_PG_BIT = 0x40000000;//!<配置进行指示位
        /// <summary>
        /// Each baud rate is a separate bit, so 9600 | 115200 gives the mask 0x11; AUTOMAX shares
        /// the value 0x40000000 with IFCONFIG_PG_BIT, so the value alone does not tell which
        /// constant is meant.
        /// </summary>
        public const long MV_FG_BAUDRATE_9600 = 0x00000001;//!<波特率值 9600
        public const long MV_FG_BAUDRATE_19200 = 0x00000002;//!<波特率值 19200
        public const long MV_FG_BAUDRATE_38400 = 0x00000004;//!<波特率值 38400
        public const long MV_FG_BAUDRATE_57600 = 0x00000008;//!<波特率值 57600
        public const long MV_FG_BAUDRATE_115200 = 0x00000010;//!<波特率值 115200
        public const long MV_FG_BAUDRATE_230400 = 0x00000020;//!<波特率值 230400
        public const long MV_FG_BAUDRATE_460800 = 0x00000040;//!<波特率值 460800
        public const long MV_FG_BAUDRATE_921600 = 0x00000080;//!<波特率值 921600
        public const long MV_FG_BAUDRATE_AUTOMAX = 0x40000000;//!<自动最大波特率

        /// <summary>
        /// Interface types are powers of two and combine, e.g. GEV | CXP = 9; device types count 1
        /// to 5 and do not: 3 is CAMERALINK, not GEV | U3V.
        /// </summary>
        public const int MV_FG_GEV_INTERFACE = 1;   //!< GigE网卡采集卡
        public const int MV_FG_U3V_INTERFACE = 2;   //!< USB3.0采集卡
        public const int MV_FG_CAMERALINK_INTERFACE = 4; //!< camera link三合一采集卡
        public const int MV_FG_CXP_INTERFACE = 8;  //!< cxp采集卡
        public const int MV_FG_XoF_INTERFACE = 16;  //!< x-frame采集卡
        public const int MV_FG_GEV_DEVICE = 1;   //!< GigE相机
        public const int MV_FG_U3V_DEVICE = 2;   //!< USB3.0相机
        public const int MV_FG_CAMERALINK_DEVICE = 3;    //!< camera link三合一相机
        public const int MV_FG_CXP_DEVICE = 4;    //!< cxp相机
        public const int MV_FG_XoF_DEVICE = 5;    //!< x-frame相机
    }
}
