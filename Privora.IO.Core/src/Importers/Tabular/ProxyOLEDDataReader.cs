/*
 * Runs each OLE DB request in a separate OLEDBProxy.exe process, talking to it over a NetMQ
 * request socket bound to a random local TCP port. Every call to ExecuteQuery, ExecuteScalar,
 * GetDataHoldersNames or GetColumnsNames starts a fresh child process with the endpoint, file
 * path, connection string and query on its command line. It then loops on send-receive pairs until
 * a result, an error or a goodbye arrives. Afterwards the child is waited on briefly and killed if
 * still running.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Privora.IO.Contract;
using NetMQ;
using NetMQ.Sockets;
using ProtoBuf.Data;

namespace Privora.IO.Core.Importers.Tabular
{
    /// <summary>
    /// An OLEDB reader that runs its queries through a separate proxy process
    /// </summary>
    public class ProxyOLEDDataReader : OLEDDataReader
    {
        
        /// <summary>
        /// Whether the proxy process is run visibly in debug mode
        /// </summary>
        public static bool IsDebugging = false;

        public string LogFile { get; set; } 

        /// <summary>
        /// Applied to each send and each receive; the first receive also waits for the proxy to
        /// start and read the file.
        /// </summary>
        readonly TimeSpan _timeout = TimeSpan.FromSeconds(30);

        public ProxyOLEDDataReader(string filePath, string extendedProperties="",string password="") : base(filePath, AccessReaderEngine.ProxyOLEDB, extendedProperties, password)
        {
        }

        public override DataTable ExecuteQuery(string query)
        {
            var datatable = new DataTable();
            var msg = new IPCMessage
            {
                Command = Commands.Query,
            };

            var stream = (Stream)ExecuteCommand(msg, query);
            // Rewinds the memory stream the Data chunks were written to, so deserializing starts
            // at the first byte.
            stream.Seek(0, SeekOrigin.Begin);

            using (var dr = DataSerializer.Deserialize(stream))
            {
                datatable.Load(dr);
            }
            return datatable;
        }

        public override int ExecuteScalar(string query)
        {
            var msg = new IPCMessage
            {
                Command = Commands.Scalar,
            };

            // The reply text is parsed with int.Parse in ExecuteCommand, so a non-numeric reply
            // throws FormatException.
            return (int)ExecuteCommand(msg, query);
        }

        public override List<string> GetDataHoldersNames()
        {
            var msg = new IPCMessage
            {
                Command = Commands.Tables,
            };
            // The reply text is split on commas, so a name containing a comma comes back as two
            // entries.
            return (List<string>)ExecuteCommand(msg, "");
        }

        public override List<string> GetColumnsNames(string dataHolderName)
        {
            var msg = new IPCMessage
            {
                Command = Commands.Columns,
            };
            // The data holder name travels as the query.
            return (List<string>)ExecuteCommand(msg, dataHolderName);
        }

        /// <summary>
        /// The query reaches the proxy on its command line, not in the message; the message carries
        /// only the command and empty text and payload frames.
        /// </summary>
        private object ExecuteCommand(IPCMessage message, string query)
        {
            var counter = 0;
            Stream destinationStream = new MemoryStream();            
            {
                object retObject = null;
                using (var client = new RequestSocket())
                {

                    // The socket binds before the process starts, so the endpoint passed on the
                    // command line is already listening.
                    var endpoint = GetEndPoint(client);
                    var process = GetProcess(query, endpoint);

                    var finished = false;
                    // A request socket must alternate send and receive, so every pass sends the
                    // command again before the next receive; Hello and Data replies keep the loop
                    // going, giving one Data chunk per round trip.
                    while (!finished)
                    {
                        var tryToSend = client.TrySendMultipartMessage(_timeout, message.ConvertToNetMQMessage());
                        if (!tryToSend)
                        {
                            CloseChildProcess(process);
                            throw new Exception($"Could not send request to OLEDB proxy");
                        }

                        NetMQMessage response = null;

                        var tryToReceive = client.TryReceiveMultipartMessage(_timeout, ref response);
                        if (!tryToReceive)
                        {
                            CloseChildProcess(process);
                            throw new Exception($"Response timeout in reading query data from OLEDB proxy");
                        }

                        var responseMessage = IPCMessage.Parse(response);
                        switch (responseMessage.Command)
                        {
                            case Commands.Hello:
                                break;
                            case Commands.Scalar:
                                retObject = int.Parse(responseMessage.Text);
                                finished = true;
                                break;
                            case Commands.Tables:
                                retObject = new List<string>(responseMessage.Text.Split(','));
                                finished = true;
                                break;
                            case Commands.Columns:
                                retObject = new List<string>(responseMessage.Text.Split(','));
                                finished = true;
                                break;
                            case Commands.Data:
                                // Chunks are appended in arrival order to one MemoryStream, which
                                // becomes the result once any Data chunk has arrived.
                                destinationStream.Write(responseMessage.Payload, 0, responseMessage.Payload.Length);
                                counter += responseMessage.Payload.Length;
                                retObject = destinationStream;
                                break;
                            case Commands.Exception:
                                CloseChildProcess(process);
                                throw new Exception(responseMessage.Text);
                            // The goodbye is echoed without waiting for a reply, and the loop ends
                            // with whatever result came before.
                            case Commands.GoodBye:
                                var byeMessage = new IPCMessage { Command = Commands.GoodBye };
                                var mqByMsg = byeMessage.ConvertToNetMQMessage();
                                client.SendMultipartMessage(mqByMsg);
                                finished = true;
                                break;
                            default:
                                finished = true;
                                break;
                        }
                    }

                    CloseChildProcess(process);

                }

                return retObject;

            }

        }


        /// <summary>
        /// Gives the child half a second to exit before killing it; in debug mode it first waits
        /// seven seconds.
        /// </summary>
        protected static void CloseChildProcess(Process proc)
        {
            if (IsDebugging)
            {
                Thread.Sleep(7 * 1000);
            }
            if (!proc.WaitForExit(500))
            {
                proc.Kill();
            }
        }

        protected Process GetProcess(string query, string endpoint)
        {
            var arguments = new List<string>()
            {
                $"-e {endpoint}",
                $"-f {QuoteArgument(_filePath)}",
                $"-c {QuoteArgument(ConnectionString)}",
                $"-q {QuoteArgument(query)}"
            };


            var process = new Process();

            // Path.GetDirectoryName on a base directory ending in a separator returns that
            // directory itself, so the executable is looked up in an OLEDBProxy folder under the
            // application base directory.
            var exeName = Path.Combine(Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory), "OLEDBProxy", "OLEDBProxy.exe");

            process.StartInfo.FileName = exeName;

            if (!string.IsNullOrEmpty(LogFile))
            {
                arguments.Add($" -l {QuoteArgument(LogFile)}");
            }

            if (!IsDebugging)
            {
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            else
            {
                arguments.Add("-d");
            }

            process.StartInfo.Arguments = string.Join(" ", arguments);

            process.Start();
            return process;
        }

        /// <summary>
        /// Quotes one argument for the Windows command-line parser: backslashes before a quote are
        /// doubled and the quote escaped, and trailing backslashes are doubled so they do not
        /// escape the closing quote. Example: a"b becomes "a\"b" and C:\dir\ becomes "C:\dir\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (value == null) { return "\"\""; }
            var escaped = Regex.Replace(value, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return "\"" + escaped + "\"";
        }

        /// <summary>
        /// Binds to a random free port on the loopback address and returns the resulting tcp
        /// endpoint string for the child.
        /// </summary>
        protected static string GetEndPoint(RequestSocket socket)
        {
            socket.BindRandomPort("tcp://127.0.0.1");
            return socket.Options.LastEndpoint;
        }
    }
}
