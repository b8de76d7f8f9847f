using BelraVex.ObmeRix.CommonTypes;

namespace BelraVex.PlogConverter
{
    /// <summary>
    /// A warning of a report as the renderers take it.
    /// </summary>
    public class ErrorInfoAdapter
    {
        public ErrorInfoAdapter(ErrorInfo errorInfo)
        {
            ErrorInfo = errorInfo;
        }

        public ErrorInfo ErrorInfo { get; }

        public bool FavIcon
        {
            get { return ErrorInfo.FavIcon; }
            set { ErrorInfo.FavIcon = value; }
        }

        public int DefaultOrder
        {
            get { return ErrorInfo.DefaultOrder; }
            set { ErrorInfo.DefaultOrder = value; }
        }
    }
}
