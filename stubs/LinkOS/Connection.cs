// Stand-in for Zebra's LinkOS connection: a network printer ("TCP:host[:port]", port 9100 by default) is whatever listens there and gets
// the bytes over TCP; any other (a Bluetooth printer) appends its input to printer-<address>.out in the app's data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using LinkOS.Plugin.Abstractions;

namespace LinkOS.Plugin.Abstractions
{
    public interface IConnection
    {
        bool IsConnected { get; }
        int MaxTimeoutForRead { get; set; }
        void Open();
        void Close();
        void Write(byte[] data);
        byte[] SendAndWaitForResponse(byte[] data, int initialResponseTimeout, int responseCompletionTimeout, string terminator);
    }
}

namespace LinkOS.Plugin
{
    public class ConnectionBuilder
    {
        public static ConnectionBuilder Current { get; } = new ConnectionBuilder();

        public IConnection Build(string address) => new PrinterConnection(address);

        class PrinterConnection : IConnection
        {
            static readonly Dictionary<string, Dictionary<string, string>> variables = new Dictionary<string, Dictionary<string, string>>();
            readonly string _path, _address;
            TcpClient _tcp;

            public PrinterConnection(string address)
            {
                _address = address;
                var name = new string(address.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
                _path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create), "printer-" + name + ".out");
            }

            public bool IsConnected { get; private set; }
            /// <summary>
            /// Kept but never read here, since no read from the printer takes place.
            /// </summary>
            public int MaxTimeoutForRead { get; set; }
            /// <summary>
            /// Only a TCP address opens a real link; any other address just sets IsConnected, where
            /// LinkOS opens a link to the printer itself.
            /// </summary>
            public void Open()
            {
                if (_address.StartsWith("TCP:", StringComparison.OrdinalIgnoreCase))
                {
                    var host = _address.Substring(4).Split(':');
                    _tcp = new TcpClient(host[0], host.Length > 1 ? int.Parse(host[1]) : 9100);
                }
                IsConnected = true;
            }

            public void Close()
            {
                _tcp?.Dispose();
                _tcp = null;
                IsConnected = false;
            }

            public void Write(byte[] data)
            {
                if (!IsConnected)
                    throw new InvalidOperationException("The connection is not open.");
                if (_tcp != null)
                    _tcp.GetStream().Write(data, 0, data.Length);
                else
                    using (var file = new FileStream(_path, FileMode.Append))
                        file.Write(data, 0, data.Length);
                lock (variables)
                    foreach (Match set in Regex.Matches(text(data), "! U1 setvar \"([^\"]+)\" \"([^\"]*)\""))
                        state()[set.Groups[1].Value] = set.Groups[2].Value;
            }

            // A Zebra keeps the variables set with "! U1 setvar" and answers "! U1 getvar" with their quoted values.
            public byte[] SendAndWaitForResponse(byte[] data, int initialResponseTimeout, int responseCompletionTimeout, string terminator)
            {
                // Both timeouts and the terminator are ignored: the answer is built at once from
                // the setvar values stored here, with "?" for unknown ones, instead of being read
                // back from a printer.
                Write(data);
                lock (variables)
                    return Encoding.UTF8.GetBytes(string.Concat(Regex.Matches(text(data), "! U1 getvar \"([^\"]+)\"").Cast<Match>()
                        .Select(get => "\"" + (state().TryGetValue(get.Groups[1].Value, out var value) ? value : "?") + "\"")));
            }

            // A printer's variables outlive a connection to it.
            Dictionary<string, string> state() => variables.TryGetValue(_path, out var found) ? found : variables[_path] = new Dictionary<string, string>();

            static string text(byte[] data) => Encoding.UTF8.GetString(data);
        }
    }
}
