// Stand-in for the cloud IoT device client library (the package is not served here), with only
// the members FenraLor calls. It takes cloud-to-device messages from the cloud-service
// stand-in (stubs/CloudStandIn) over HTTP instead of AMQP: the host name is that stand-in's
// host:port. ReceiveAsync waits for a message (null when none came within the stand-in's wait),
// CompleteAsync tells the stand-in the message was handled, CloseAsync ends receiving: the
// stand-in answers this client's waiting receive with no message, and later calls fail.
using System;
using System.Net;
using System.Threading.Tasks;

namespace Microsoft.Azure.Devices.Client
{
    public enum TransportType
    {
        Amqp_WebSocket_Only
    }

    public interface IAuthenticationMethod
    {
    }

    public class DeviceAuthenticationWithRegistrySymmetricKey : IAuthenticationMethod
    {
        public DeviceAuthenticationWithRegistrySymmetricKey(string deviceId, string key)
        {
            DeviceId = deviceId;
            Key = key;
        }

        internal string DeviceId { get; private set; }
        internal string Key { get; private set; }
    }

    public class Message
    {
        private readonly byte[] bytes;

        public Message(byte[] byteArray)
        {
            bytes = byteArray;
        }

        internal string LockToken { get; set; }

        public byte[] GetBytes()
        {
            return bytes;
        }
    }

    public class DeviceClient
    {
        private readonly string deviceAddress;
        private readonly string key;
        private readonly string clientId = Guid.NewGuid().ToString("N");
        private volatile bool closed;

        private DeviceClient(string hostName, DeviceAuthenticationWithRegistrySymmetricKey authentication)
        {
            deviceAddress = "http://" + hostName + "/devices/" + Uri.EscapeDataString(authentication.DeviceId);
            key = authentication.Key;
        }

        public uint OperationTimeoutInMilliseconds { get; set; }

        public static DeviceClient Create(string hostName, IAuthenticationMethod authenticationMethod, TransportType transportType)
        {
            return new DeviceClient(hostName, (DeviceAuthenticationWithRegistrySymmetricKey)authenticationMethod);
        }

        public Task<Message> ReceiveAsync()
        {
            return Task.Run(() =>
            {
                using (WebClient web = Open())
                {
                    byte[] body = web.DownloadData(deviceAddress + "/messages?client=" + clientId);
                    string lockToken = web.ResponseHeaders["Lock-Token"];
                    return lockToken == null ? null : new Message(body) { LockToken = lockToken };
                }
            });
        }

        public Task CompleteAsync(Message message)
        {
            return Task.Run(() =>
            {
                using (WebClient web = Open())
                {
                    web.UploadData(deviceAddress + "/messages/" + message.LockToken, "DELETE", new byte[0]);
                }
            });
        }

        /// <summary>Tells the stand-in before it returns, so no message is handed to this client afterwards.</summary>
        public Task CloseAsync()
        {
            try
            {
                using (WebClient web = Open())
                {
                    closed = true;
                    web.UploadData(deviceAddress + "/close?client=" + clientId, "POST", new byte[0]);
                }
                return Task.FromResult(0);
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
        }

        private WebClient Open()
        {
            if (closed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            WebClient web = new WebClient();
            web.Headers[HttpRequestHeader.Authorization] = key;
            return web;
        }
    }
}
