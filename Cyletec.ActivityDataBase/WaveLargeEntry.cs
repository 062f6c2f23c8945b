/*
 * Wave entry fixed to the Large size class and its 32768-byte slot.
 */
namespace Cyletec.ActivityDataBase
{
    public class WaveLargeEntry : WaveEntryBase
    {
        public WaveLargeEntry(int entrySize)
            : base(WaveSetType.Large, entrySize)
        {
        }
    }
}
