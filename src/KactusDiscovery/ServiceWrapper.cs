using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a WCF client channel of the contract T at net.tcp://{valueA}/{valueB}, where valueA is
    /// the server's host and port and valueB the service's path.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(), new EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}
