// Stand-in for the cloud IoT device client library (the package is not served here), with only
// the members 006_FenraLor calls. Create keeps the host name and the device's credentials;
// ReceiveAsync waits for a cloud-to-device message. No hub hands messages to this client yet,
// so ReceiveAsync waits until the client is closed and then fails, as a closed client does.
using System;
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
        private readonly string deviceId;
        private readonly string key;

        public DeviceAuthenticationWithRegistrySymmetricKey(string deviceId, string key)
        {
            this.deviceId = deviceId;
            this.key = key;
        }
    }

    public class Message
    {
        private readonly byte[] bytes;

        public Message(byte[] byteArray)
        {
            bytes = byteArray;
        }

        public byte[] GetBytes()
        {
            return bytes;
        }
    }

    public class DeviceClient
    {
        private readonly string hostName;
        private readonly IAuthenticationMethod authenticationMethod;
        private readonly TransportType transportType;
        private readonly TaskCompletionSource<Message> closed = new TaskCompletionSource<Message>();

        private DeviceClient(string hostName, IAuthenticationMethod authenticationMethod, TransportType transportType)
        {
            this.hostName = hostName;
            this.authenticationMethod = authenticationMethod;
            this.transportType = transportType;
        }

        public uint OperationTimeoutInMilliseconds { get; set; }

        public static DeviceClient Create(string hostName, IAuthenticationMethod authenticationMethod, TransportType transportType)
        {
            return new DeviceClient(hostName, authenticationMethod, transportType);
        }

        public Task<Message> ReceiveAsync()
        {
            return closed.Task;
        }

        public Task CompleteAsync(Message message)
        {
            return Task.FromResult(0);
        }

        public Task CloseAsync()
        {
            closed.TrySetException(new ObjectDisposedException(GetType().Name));
            return Task.FromResult(0);
        }
    }
}
