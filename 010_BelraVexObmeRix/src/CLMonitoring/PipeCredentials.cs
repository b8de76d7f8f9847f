namespace BelraVex.ObmeRix.CLMonitoring
{
    /// <summary>
    /// Shared pipe constants; MaxMessageSize is computed in int arithmetic (524,288,000 bytes), so
    /// growing it past int range would overflow before widening to long.
    /// </summary>
    class PipeCredentials
    {
        /// <summary>
        /// Имя трубы
        /// </summary>
        public const string PipeName = "PipeCLMonitoring";

        /// <summary>
        /// Корневая директория трубы
        /// </summary>
        public const string PipeRoot = "net.pipe://localhost/";

        /// <summary>
        /// Максимальный размер сообщения (500мБ)
        /// </summary>
        public const long MaxMessageSize = 500 * 1024 * 1024;
    }
}
