using System;

namespace DravaRio
{
    /// <summary>
    /// A VE's entry in the client's tree. The VE's registry hive is loaded under HKEY_USERS by
    /// this entry's reg name.
    /// </summary>
    public class VENode
    {
        private string _RegName;

        public VENode(string regName)
        {
            _RegName = regName;
        }

        public string GetRegName()
        {
            return _RegName;
        }
    }

    /// <summary>
    /// What the client knows of a running VE: where it lives, its desktop, its registry node and
    /// the job object its processes run in.
    /// </summary>
    public class VERuntimeInfo
    {
        private string _JobName;

        public VERuntimeInfo(string jobName)
        {
            _JobName = jobName;
        }

        public Guid VEGuid { get; set; }
        public string AbsolutePath { get; set; }
        public string DesktopName { get; set; }
        public string VEDataPath { get; set; }
        public VENode Node { get; set; }

        private IntPtr Job { get; set; }

        public string GetJobName()
        {
            return _JobName;
        }

        public void SetJob(IntPtr job)
        {
            Job = job;
        }
    }
}
