/*
 * Wave entry fixed to the Medium size class and its 16384-byte slot.
 */
namespace Cyletec.ActivityDataBase
{
    public class WaveMediumEntry : WaveEntryBase
    {
        public WaveMediumEntry(int entrySize) 
            : base(WaveSetType.Medium, entrySize)
        {
        }
    }
}
