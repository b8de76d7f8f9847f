/*
 * Marks one operation at a time as running through a static flag: construction sets it, a second
 * construction before Dispose throws ObmeRixException, and Dispose clears it.
 */
namespace BelraVex.ObmeRix
{
    public sealed class Progress : System.IDisposable
    {
        public static volatile bool InProgress = false;

        public Progress()
        {
            if (InProgress)
                throw new ObmeRixException("Progress was already started!");

            InProgress = true;
        }

        public void Dispose()
        {
            InProgress = false;
        }
    }
}
