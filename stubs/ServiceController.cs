// Stands in for the Windows service control manager: the machine's services are the lines of
// services.txt in the working directory, each a service name and its status, e.g. "WbioSrvc Stopped".
using System.IO;
using System.Linq;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
    }

    public class ServiceController
    {
        const string ServicesFile = "services.txt";

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status
        {
            get
            {
                // Here the status is reread from the file on every get, whereas the real class
                // caches it until Refresh.
                string[] service = Services().FirstOrDefault(s => s[0] == ServiceName);
                if (service == null)
                {
                    throw new InvalidOperationException(String.Format("Service {0} was not found on computer '.'.", ServiceName));
                }
                return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), service[1]);
            }
        }

        public static ServiceController[] GetServices()
        {
            return Services().Select(s => new ServiceController(s[0])).ToArray();
        }

        public void Start()
        {
            if (Status == ServiceControllerStatus.Running)
            {
                throw new InvalidOperationException(String.Format("Cannot start service {0} on computer '.'. An instance of the service is already running.", ServiceName));
            }
            // Here the service becomes Running at once, unlike Windows, where Start can return
            // while it is still StartPending.
            File.WriteAllLines(ServicesFile, Services().Select(s => s[0] + " " + (s[0] == ServiceName ? ServiceControllerStatus.Running.ToString() : s[1])));
        }

        private static string[][] Services()
        {
            if (!File.Exists(ServicesFile))
            {
                return new string[0][];
            }
            return File.ReadAllLines(ServicesFile).Select(l => l.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(s => s.Length == 2).ToArray();
        }
    }
}
