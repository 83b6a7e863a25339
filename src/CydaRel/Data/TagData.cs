/*
 * Plain data holders with auto-properties and no logic: Setting groups power, sound, frequency,
 * cycle and version values, and TagInfo pairs an epc string with an rssi string.
 */
using CydaRel.Data;

namespace CydaRel.Data
{
    public class Setting
    {
        public int power { get; set; }
        public bool sound { get; set; }
        public string WorkingFrequency { get; set; }
        public int readingCycle { get; set; }//发射时间
        public int restCycle { get; set; }//休息时间
        public string version { get; set; }
    }

    /// <summary>
    ///  标签数据
    /// </summary>
    public class TagInfo
    {
        public string epc { get; set; }
        public string rssi { get; set; }
    }



}
