using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;

namespace EVBENORPipes
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public string Message { get; }

        public MessageReceivedEventArgs(string message)
        {
            Message = message;
        }
    }

    /// <summary>
    /// A named pipe that compiler wrappers connect to, one message (the whole text a client
    /// writes before closing) per connection. ServerId is the pipe name the wrappers are given.
    /// </summary>
    public class PipeServer
    {
        public event EventHandler<MessageReceivedEventArgs> MessageReceivedEvent;

        public string ServerId { get; } = "EVBENORPipe_" + Guid.NewGuid().ToString("N");

        private volatile bool _stopping;
        private Thread _listener;

        public void Start()
        {
            _listener = new Thread(Listen) { IsBackground = true, Name = "CLMonitor pipe server" };
            _listener.Start();
        }

        public void Stop()
        {
            _stopping = true;
            // Wakes the listener from waiting for a connection.
            try
            {
                using (var client = new NamedPipeClientStream(".", ServerId, PipeDirection.Out))
                    client.Connect(1000);
            }
            catch (Exception e) when (e is TimeoutException || e is IOException)
            {
            }
            _listener?.Join();
        }

        private void Listen()
        {
            while (!_stopping)
            {
                using (var server = new NamedPipeServerStream(ServerId, PipeDirection.In, NamedPipeServerStream.MaxAllowedServerInstances))
                {
                    server.WaitForConnection();
                    if (_stopping)
                        break;
                    string message;
                    using (var reader = new StreamReader(server, Encoding.UTF8))
                        message = reader.ReadToEnd();
                    if (!String.IsNullOrWhiteSpace(message))
                        MessageReceivedEvent?.Invoke(this, new MessageReceivedEventArgs(message));
                }
            }
        }
    }
}
