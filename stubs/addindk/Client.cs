// Stand-in for addin.dk's licence client, addindk.License.Client. Its licence server always refuses:
// every event that it logs raises Error, never Success.
using System;

namespace addindk.License
{
    public class Client
    {
        public event Action<string> Error;
#pragma warning disable CS0067 // a refusing licence server never succeeds
        public event Action<string> Success;
#pragma warning restore CS0067

        public Client(Guid license, Guid product) { }

        public void LogEvent(Guid product, string version, string eventName)
        {
            Console.WriteLine($"addin.dk licence: {eventName} event of {product} {version} refused");
            Error?.Invoke("Licence refused");
        }
    }
}
