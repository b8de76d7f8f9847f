namespace BelraVex.ObmeRix.CommonTypes
{
    /// <summary>
    /// Event arguments that carry one value, e.g. the exception VSSearchUtils reports.
    /// </summary>
    public class EventArgs<T> : System.EventArgs
    {
        public EventArgs(T eventData)
        {
            EventData = eventData;
        }

        public T EventData { get; }
    }
}
