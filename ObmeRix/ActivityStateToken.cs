namespace BelraVex.ObmeRix
{
    /// <summary>
    /// The activity state the service host relays from the plug-in's pause and resume requests to
    /// the running analyzers: active until the host sets it otherwise.
    /// </summary>
    internal sealed class ActivityStateToken : IActivityStateToken
    {
        private volatile bool _isActive = true;

        public bool IsActive => _isActive;

        public void Set(bool isActive) => _isActive = isActive;
    }
}
