using System;
using CydaRel.Data;
using CydaRel.Util;
using CydaRel.Correspondence;

namespace CydaRel.API
{
    /********************************************
     * 说明：蓝牙接收器API
     ********************************************/  
    public class MST1126
    {
      
        /**控制功率*/
        public const int MAX_POWER = 25;

        /**声音开*/
        public const int SOOUND_ON = 6;
        /**声音关*/
        public const int SOOUND_OFF = 8;

       
        /**频段:中国2**/
        public const String CHINA2 = "China2(920MHz-925MHz)";
        /**频段:中国1*/
        public static String CHINA1 =  "China1(840MHz-845MHz)";
        /**频段:欧洲*/
        public const String EUROPE = "Europe(865MHz-868MHz)";
        /**频段:美国*/
        public const String USA = "USA(902MHz-928MHz)";
        /**频段:韩国*/
        public const String KOREA = "Korea(917MHz-923MHz)";
        /**频段:日本*/
        public const String JAPAN = "Japan(952MHz-953MHz)";

        /**扫描模式：RFID*/
        public const String RFID = "RFID";
        /**扫描模式：BARCODE*/
        public const String BARCODE = "BARCODE";
        /**扫描模式：FREE*/
        public const String FREE = "FREE";
    }
     
}
