// Stand-in for the program's service, which watches the processes that a VE starts and switches
// between desktops: this one logs each request it is given.
using System;
using DravaRio.Logging;

namespace Dravario.Client
{
    public static class ServiceStub
    {
        public static void MonitorExlporer(int processId, string jobName, string dataPath, string desktopName)
        {
            new Logger().DebugFormat("ServiceStub: monitor Explorer, process {0}, job {1}, data {2}, desktop {3}",
                                     processId, jobName, dataPath, desktopName);
        }

        public static void MonitorUI(int processId, string desktopName)
        {
            new Logger().DebugFormat("ServiceStub: monitor the UI, process {0}, desktop {1}", processId, desktopName);
        }

        public static void Switch(Guid veGuid)
        {
            new Logger().DebugFormat("ServiceStub: switch to VE {0}", veGuid);
        }
    }
}
