/*
 * Reader working modes, with RFID, barcode and free as 0 to 2.
 */
namespace CydaRel.Data
{
    /**工作模式*/
    public enum WorkingMode
    {
        RFID=0,BARCODE=1,FREE=2
    }
}
