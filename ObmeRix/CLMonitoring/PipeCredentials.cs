using System;
using System.Configuration;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace BelraVex.ObmeRix.CLMonitoring
{
    /// <summary>
    /// Shared pipe constants; MaxMessageSize is computed in int arithmetic (524,288,000 bytes), so
    /// growing it past int range would overflow before widening to long.
    /// </summary>
    public class PipeCredentials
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

        /// <summary>
        /// The application setting that gives the TCP root where the platform has no named pipes
        /// that carry a duplex contract.
        /// </summary>
        public const string TcpRootSetting = "CLMonitoringTcpRoot";

        private static bool HasNamedPipes => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// The named pipe where the platform has one; else TCP on this machine, at the root the
        /// setting gives.
        /// </summary>
        public static string Address =>
            (HasNamedPipes ? PipeRoot : (ConfigurationManager.AppSettings[TcpRootSetting] ?? "net.tcp://127.0.0.1:8736/")) + PipeName;

        public static Binding CreateBinding()
        {
            if (HasNamedPipes)
                return new NetNamedPipeBinding { MaxReceivedMessageSize = MaxMessageSize, MaxBufferSize = (int)MaxMessageSize, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
            return new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = MaxMessageSize, MaxBufferSize = (int)MaxMessageSize, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
        }
    }
}
