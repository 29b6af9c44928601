/*
 * Declares a WCF service contract with one licence-request operation, and a client that forwards
 * each call over the channel ClientBase builds from the given binding and endpoint.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ZenviNia.MellaVex
{
    /// <summary>
    /// The licence web service
    /// </summary>
    [ServiceContract]
    public interface IServiceRalbeTia
    {
        [OperationContract]
        string LicenseRequest(string url, string request, string program, string user);
    }

    /// <summary>
    /// The client of the licence web service
    /// </summary>
    public class ServiceRalbeTiaClient : ClientBase<IServiceRalbeTia>, IServiceRalbeTia
    {
        /// <summary>
        /// The binding and address come from the caller rather than from a named configuration
        /// endpoint.
        /// </summary>
        public ServiceRalbeTiaClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public string LicenseRequest(string url, string request, string program, string user)
        {
            // Faults and communication errors from the service reach the caller as exceptions.
            return Channel.LicenseRequest(url, request, program, user);
        }
    }
}
