/*
 * Event arguments and their handler delegate, carrying a single new integer position to
 * subscribers of a position-changed event.
 */
namespace BelraVex.ObmeRix.Standalone
{
    public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);

    public class PositionChangedEventArgs : System.EventArgs
    {
        public readonly int NewPosition;

        public PositionChangedEventArgs(int newPosition)
        {
            NewPosition = newPosition;
        }
    }
}
