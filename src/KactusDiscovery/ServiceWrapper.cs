using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF channel to the application server: a net.tcp channel for the address
    /// net.tcp://{serverAddress}/{serviceName}, where serverAddress is the server with its port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string serverAddress, string serviceName)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(), new EndpointAddress("net.tcp://" + serverAddress + "/" + serviceName));
            Channel = factory.CreateChannel();
            // The factory is released with its channel, whether the channel is closed or aborted.
            ((ICommunicationObject)Channel).Closed += (sender, e) => factory.Abort();
        }

        /// <summary>
        /// The proxy that every call goes through; it is also an IClientChannel.
        /// </summary>
        public T Channel { get; private set; }
    }
}
