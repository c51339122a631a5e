using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel of contract T to the application server at host servidor, port puerto. The
    /// contract requires a session, which net.tcp gives.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), "net.tcp://" + servidor + ":" + puerto + "/KNmPlcocWCF").CreateChannel();
        }
    }
}
