// Stand-in for the OLE DB proxy program (OLEDBProxy.exe), which is not in the project and can't be
// had. ProxyOLEDDataReader starts it with -e endpoint -f file -c connection string -q query
// [-l log] [-d] and sends it one request over NetMQ (IPCMessage: Tables, Columns, Scalar or Query).
// It answers from TabularFile, which reads the file with served packages instead of OLE DB; a query
// result goes back as DataSerializer chunks in Data messages, then GoodBye.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetMQ;
using NetMQ.Sockets;
using Privora.IO.Core.Importers.Tabular;
using ProtoBuf.Data;

namespace OLEDBProxy
{
    internal static class Program
    {
        private const int ChunkSize = 64 * 1024;
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private static readonly string[] Switches = { "-e", "-f", "-c", "-q", "-l", "-d" };
        private static string _log;
        private static bool _debug;

        private static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (var i = 0; i < args.Length; i++)
            {
                if (Switches.Contains(args[i]))
                    options[args[i]] = i + 1 < args.Length && !Switches.Contains(args[i + 1]) ? args[++i] : "";
            }
            if (!options.TryGetValue("-e", out var endpoint) || !options.TryGetValue("-f", out var file))
            {
                Console.Error.WriteLine("Usage: OLEDBProxy -e endpoint -f file -c connection-string -q query [-l log] [-d]");
                return 2;
            }
            options.TryGetValue("-c", out var connection);
            options.TryGetValue("-q", out var query);
            options.TryGetValue("-l", out _log);
            _debug = options.ContainsKey("-d");

            using (var socket = new ResponseSocket())
            {
                socket.Options.Linger = TimeSpan.FromSeconds(1);
                socket.Connect(endpoint);
                var request = IPCMessage.Parse(socket.ReceiveMultipartMessage());
                Log($"{request.Command} {file} [{connection}] {query}");
                List<IPCMessage> replies;
                try
                {
                    replies = Answer(request.Command, new TabularFile(file, connection), query);
                }
                catch (Exception e)
                {
                    Log(e.ToString());
                    replies = new List<IPCMessage> { new IPCMessage { Command = Commands.Exception, Text = e.Message } };
                }
                foreach (var reply in replies)
                {
                    socket.SendMultipartMessage(reply.ConvertToNetMQMessage());
                    // The reader asks again after each Data chunk, and answers GoodBye with GoodBye.
                    if (reply.Command != Commands.Data && reply.Command != Commands.GoodBye) break;
                    NetMQMessage next = null;
                    if (!socket.TryReceiveMultipartMessage(Timeout, ref next)) break;
                }
            }
            NetMQConfig.Cleanup();
            return 0;
        }

        private static List<IPCMessage> Answer(Commands command, TabularFile file, string query)
        {
            switch (command)
            {
                case Commands.Tables:
                    return Reply(Commands.Tables, string.Join(",", file.TableNames));
                case Commands.Columns:
                    return Reply(Commands.Columns, string.Join(",", file.Table(query).Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName)));
                case Commands.Scalar:
                    var scalar = file.Select(query);
                    return Reply(Commands.Scalar, scalar.Rows.Count == 0 ? "" : Convert.ToString(scalar.Rows[0][0], System.Globalization.CultureInfo.InvariantCulture));
                case Commands.Query:
                    var stream = new MemoryStream();
                    using (var reader = file.Select(query).CreateDataReader())
                        DataSerializer.Serialize(stream, reader);
                    var data = stream.ToArray();
                    var replies = new List<IPCMessage>();
                    for (var offset = 0; offset < data.Length; offset += ChunkSize)
                    {
                        var chunk = data.AsSpan(offset, Math.Min(ChunkSize, data.Length - offset)).ToArray();
                        replies.Add(new IPCMessage { Command = Commands.Data, Payload = chunk, PayloadSize = chunk.Length });
                    }
                    replies.Add(new IPCMessage { Command = Commands.GoodBye });
                    return replies;
                default:
                    throw new NotSupportedException($"The OLE DB proxy does not answer {command}.");
            }
        }

        private static List<IPCMessage> Reply(Commands command, string text) =>
            new List<IPCMessage> { new IPCMessage { Command = command, Text = text } };

        private static void Log(string message)
        {
            if (!string.IsNullOrEmpty(_log))
                File.AppendAllText(_log, $"{DateTime.Now:O} {message}{Environment.NewLine}");
            if (_debug)
                Console.WriteLine(message);
        }
    }
}
