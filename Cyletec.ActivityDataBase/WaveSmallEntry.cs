/*
 * Wave entry fixed to the Small size class and its 8192-byte slot.
 */
namespace Cyletec.ActivityDataBase
{
    public class WaveSmallEntry : WaveEntryBase
    {
        public WaveSmallEntry(int entrySize) 
            : base(WaveSetType.Small, entrySize)
        {
        }
    }
}
