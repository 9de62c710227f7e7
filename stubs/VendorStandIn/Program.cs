// Stand-in for the vendor's servers, for running the program on a machine without them.
// Usage: VendorStandIn.exe <data.json> <folder of PelnoVik<version>.dll files> [soapPort] [httpPort]
using System;
using System.ServiceModel;
using System.Threading;
using PelnoVik.BrilavelService;

namespace VendorStandIn
{
    class Program
    {
        static void Main(string[] args)
        {
            int soapPort = args.Length > 2 ? int.Parse(args[2]) : 8731;
            int httpPort = args.Length > 3 ? int.Parse(args[3]) : 8732;
            StandInState.load(args[0]);

            ServiceHost host = new ServiceHost(typeof(BrilavelStandIn));
            BasicHttpBinding binding = new BasicHttpBinding();
            binding.MaxReceivedMessageSize = 33554432;
            binding.MaxBufferSize = 33554432;
            host.AddServiceEndpoint(typeof(brilavelPortType), binding, "http://127.0.0.1:" + soapPort + "/soap");
            host.Open();

            new HttpStandIn(httpPort, args[1]).start();

            Console.WriteLine("Vendor stand-in: SOAP on port " + soapPort + ", HTTP on port " + httpPort + ", writing " + StandInState.receivedPath);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
