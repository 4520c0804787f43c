/*
 * Carries one request or reply between this process and the OLEDB proxy as a three-frame NetMQ
 * message: command number, text, payload bytes. ConvertToNetMQMessage writes the frames in the
 * order the NetMQMessage constructor reads them, so both sides must keep that order.
 */
using Privora.IO.Contract;
using NetMQ;

namespace Privora.IO.Core.Importers.Tabular
{
    public class IPCMessage
    {
        public Commands Command { get; set; }
        public string Text { get; set; }
        public byte[] Payload { get; set; }
        public int PayloadSize { get; set; }
        public NetMQFrame MQTextFrame
        {
            get
            {
                if (Text == null) { return new NetMQFrame(string.Empty); }
                return new NetMQFrame(Text);
            }
        }
        public NetMQFrame MQPayloadFrame 
        {
            get
            {
                if (Payload == null) { return new NetMQFrame(new byte[] { }); }
                // Only the first PayloadSize bytes go into the frame, so PayloadSize must be set
                // along with Payload; the default 0 yields an empty frame.
                return new NetMQFrame(Payload, PayloadSize);
            }
        }

        public IPCMessage() { }

        public IPCMessage(NetMQMessage msg)
        {
            Command = (Commands)msg[0].ConvertToInt32();
            Text = msg[1].ConvertToString();
            Payload = msg[2].ToByteArray(false);
        }

        public NetMQMessage ConvertToNetMQMessage()
        {
            var mqmsg = new NetMQMessage(4);
            mqmsg.Append((int)Command);
            mqmsg.Append(MQTextFrame);
            mqmsg.Append(MQPayloadFrame);

            return mqmsg;
        }

        public static IPCMessage Parse(NetMQMessage mqmsg)
        {
            return new IPCMessage(mqmsg);
        }
    }


}
