using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using AppMsg;
using DM2WebLib;
using DM2WebLib.Utils;
using XmlManagedMsg;

namespace com.pelvevel.biz.queue
{
    /// <summary>
    /// Client of the message broker's task queues; a message is found again by its reference key.
    /// Speaks STOMP 1.2 to the broker at the settings ActiveMQ\sHost and ActiveMQ\nPort; the key
    /// travels in the message header referenceKey, so a selector on it takes one message out.
    /// </summary>
    public class ActiveMQHandler
    {
        private const string REFERENCE_KEY_HEADER = "referenceKey";
        // How long DeleteMessage waits for the message with the key before answering that the queue
        // does not hold it.
        private const int RECEIVE_TIMEOUT_MS = 2000;

        // Bodies of the messages removed through this instance, by reference key, for AddToQueue.
        private readonly Dictionary<string, string> removedMessages = new Dictionary<string, string>();

        /// <summary>
        /// Adds the message to the queue and returns the XML of the added message, carrying its new
        /// referenceKey.
        /// </summary>
        public string Add(string queueName, string messageXml)
        {
            string referenceKey = Guid.NewGuid().ToString();
            Send("ActiveMQHandler:Add", queueName, referenceKey, messageXml);
            return XMLEncoder.encode(new CITaskMsgResp { referenceKey = referenceKey });
        }

        /// <summary>
        /// Removes the message with this reference key and returns its XML, or null when the queue
        /// does not hold it.
        /// </summary>
        public string DeleteMessage(string queueName, string referenceKey)
        {
            string methodName = "ActiveMQHandler:DeleteMessage";
            string messageXml = null;
            using (StompConnection connection = new StompConnection())
            {
                connection.Write("SUBSCRIBE", null, "id:0", "destination:/queue/" + queueName, "ack:client-individual",
                    "selector:" + REFERENCE_KEY_HEADER + " = '" + referenceKey.Replace("'", "''") + "'");
                StompFrame frame = connection.Read(RECEIVE_TIMEOUT_MS);
                if (frame != null)
                {
                    connection.Write("ACK", null, "id:" + frame.headers["ack"]);
                    messageXml = frame.body;
                    removedMessages[referenceKey] = messageXml;
                }
                connection.Write("UNSUBSCRIBE", null, "id:0");
                connection.Disconnect();
            }
            LogUtil.getLogger().DebugLvl(methodName, DM2ErrorCode.MSG_LEVEL_DEBUG5, "Message [{0}] {1} queue [{2}]",
                referenceKey, messageXml == null ? "is not in" : "removed from", queueName);
            return messageXml;
        }

        /// <summary>
        /// Adds the message last removed with this reference key back at the end of the queue and
        /// returns its XML, carrying the referenceKey.
        /// </summary>
        public string AddToQueue(string queueName, string referenceKey)
        {
            string messageXml;
            if (!removedMessages.TryGetValue(referenceKey, out messageXml))
            {
                LogUtil.getLogger().DebugLvl("ActiveMQHandler:AddToQueue", DM2ErrorCode.MSG_LEVEL_DEBUG1, "Message [{0}] was not removed here.", referenceKey);
                return null;
            }
            Send("ActiveMQHandler:AddToQueue", queueName, referenceKey, messageXml);
            return XMLEncoder.encode(new CITaskMsgResp { referenceKey = referenceKey });
        }

        private static void Send(string methodName, string queueName, string referenceKey, string messageXml)
        {
            using (StompConnection connection = new StompConnection())
            {
                // The receipt comes once the broker holds the message.
                connection.Write("SEND", messageXml, "destination:/queue/" + queueName, REFERENCE_KEY_HEADER + ":" + referenceKey,
                    "persistent:true", "receipt:send");
                connection.Read(-1);
                connection.Disconnect();
            }
            LogUtil.getLogger().DebugLvl(methodName, DM2ErrorCode.MSG_LEVEL_DEBUG5, "Message [{0}] added to queue [{1}]", referenceKey, queueName);
        }

        private class StompFrame
        {
            public string command;
            public Dictionary<string, string> headers = new Dictionary<string, string>();
            public string body;
        }

        /// <summary>
        /// One STOMP 1.2 session over TCP: connected on creation, closed on Dispose.
        /// </summary>
        private class StompConnection : IDisposable
        {
            private readonly TcpClient client;
            private readonly NetworkStream stream;
            // Bytes read from the socket and not yet taken.
            private readonly byte[] buffer = new byte[8192];
            private int position;
            private int length;

            public StompConnection()
            {
                string host = CVRegistryWrapper.readRegistry("ActiveMQ", "sHost");
                client = new TcpClient(host, int.Parse(CVRegistryWrapper.readRegistry("ActiveMQ", "nPort")));
                client.ReceiveTimeout = 30000;
                stream = client.GetStream();
                Write("CONNECT", null, "accept-version:1.2", "host:" + host);
                Read(-1);
            }

            /// <summary>
            /// Sends a frame; each header is "name:value", the value escaped here.
            /// </summary>
            public void Write(string command, string body, params string[] headers)
            {
                StringBuilder frame = new StringBuilder(command).Append('\n');
                foreach (string header in headers)
                {
                    int colon = header.IndexOf(':');
                    string value = header.Substring(colon + 1);
                    if (command != "CONNECT")
                    {
                        value = value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace(":", "\\c");
                    }
                    frame.Append(header, 0, colon + 1).Append(value).Append('\n');
                }
                frame.Append('\n').Append(body).Append('\0');
                byte[] bytes = Encoding.UTF8.GetBytes(frame.ToString());
                stream.Write(bytes, 0, bytes.Length);
            }

            /// <summary>
            /// Reads the next frame; null when none starts within timeoutMs (-1: no limit). An ERROR
            /// frame throws.
            /// </summary>
            public StompFrame Read(int timeoutMs)
            {
                // Line ends between frames are heart-beats.
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
                while (true)
                {
                    while (position < length && (buffer[position] == '\n' || buffer[position] == '\r'))
                    {
                        position++;
                    }
                    if (position < length)
                    {
                        break;
                    }
                    int left = (int)(deadline - DateTime.UtcNow).TotalMilliseconds;
                    if (timeoutMs >= 0 && (left <= 0 || !client.Client.Poll(left * 1000, SelectMode.SelectRead)))
                    {
                        return null;
                    }
                    Fill();
                }
                StompFrame frame = new StompFrame();
                string line = ReadLine();
                frame.command = line;
                while ((line = ReadLine()) != "")
                {
                    int colon = line.IndexOf(':');
                    string name = line.Substring(0, colon);
                    if (!frame.headers.ContainsKey(name))
                    {
                        frame.headers[name] = Regex.Replace(line.Substring(colon + 1), @"\\([\\cnr])",
                            m => m.Value == "\\c" ? ":" : m.Value == "\\n" ? "\n" : m.Value == "\\r" ? "\r" : "\\");
                    }
                }
                MemoryStream body = new MemoryStream();
                string contentLength;
                if (frame.headers.TryGetValue("content-length", out contentLength))
                {
                    for (int i = int.Parse(contentLength); i > 0; i--)
                    {
                        body.WriteByte((byte)ReadByte());
                    }
                    ReadByte();
                }
                else
                {
                    for (int b = ReadByte(); b != 0; b = ReadByte())
                    {
                        body.WriteByte((byte)b);
                    }
                }
                frame.body = Encoding.UTF8.GetString(body.ToArray());
                if (frame.command == "ERROR")
                {
                    string message;
                    frame.headers.TryGetValue("message", out message);
                    throw new IOException("Message broker error: " + message + " " + frame.body);
                }
                return frame;
            }

            public void Disconnect()
            {
                // The receipt confirms that the broker has handled every frame sent before.
                Write("DISCONNECT", null, "receipt:disconnect");
                Read(-1);
            }

            private int ReadByte()
            {
                if (position == length)
                {
                    Fill();
                }
                return buffer[position++];
            }

            private void Fill()
            {
                length = stream.Read(buffer, 0, buffer.Length);
                position = 0;
                if (length == 0)
                {
                    throw new IOException("Message broker closed the connection.");
                }
            }

            private string ReadLine()
            {
                MemoryStream line = new MemoryStream();
                for (int b = ReadByte(); b != '\n'; b = ReadByte())
                {
                    line.WriteByte((byte)b);
                }
                return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
            }

            public void Dispose()
            {
                client.Dispose();
            }
        }
    }
}
