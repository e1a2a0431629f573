using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a WCF client channel of the contract T at net.tcp://{pStServidor}/{pStServicio}, where
    /// pStServidor is the server's host and port and pStServicio the service's path.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string pStServidor, string pStServicio)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(), new EndpointAddress("net.tcp://" + pStServidor + "/" + pStServicio));
            Channel = factory.CreateChannel();
        }
    }
}
