/*
 * Stand-in for the host program's DdmLibrary settings: the monitors the host manages, the virtual
 * desktop of each and its recently used (MRU) layout numbers, read from DdmSettings.json beside
 * the program on each call, so a change of the file shows at the next refresh job (the list of
 * managed monitors is kept as it was when the controller was created). A monitor or desktop not
 * in the file gets desktop 0 and the MRU list 1, 2, 3, 4. Also the predefined layouts of each
 * orientation, keyed "0" up, with an overlapping one under "1000"; each zone is
 * "left,top,right,bottom" as fractions of the working area.
 */
using System.IO;
using System.Text.Json;

namespace DdmLibrary
{
    internal sealed record ManagedMonitor(string name, string ServiceTag, int iMST, string MVID, string DeviceID, int VirtualDesktop, List<int> LayoutMRU);

    internal static class SettingsFile
    {
        internal static List<ManagedMonitor> Monitors => Load();

        private static List<ManagedMonitor> Load()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "DdmSettings.json");
            if (!File.Exists(path))
                return new List<ManagedMonitor>();
            return JsonSerializer.Deserialize<List<ManagedMonitor>>(File.ReadAllText(path)) ?? new List<ManagedMonitor>();
        }
    }

    public static class ClassEASetting
    {
        /// <summary>
        /// monitorIndex is the monitor's place in ClassMonitorControllerBase.MonitorInfos, which
        /// follows the order of the settings file.
        /// </summary>
        public static int getVirtualDesktopID(int iMST, int monitorIndex)
        {
            ManagedMonitor? monitor = SettingsFile.Monitors.ElementAtOrDefault(monitorIndex);
            return (monitor != null && monitor.iMST == iMST) ? monitor.VirtualDesktop : 0;
        }
    }

    public static class DDMMonitorSettings
    {
        /// <summary>
        /// Returns a new list each time, since the caller may remove entries from it.
        /// </summary>
        public static List<int> getLayoutMRU(string modelName, string serviceTag, int virtualDesktopId)
        {
            ManagedMonitor? monitor = SettingsFile.Monitors.Find(x => x.name == modelName && x.ServiceTag == serviceTag && x.VirtualDesktop == virtualDesktopId);
            return monitor != null ? new List<int>(monitor.LayoutMRU) : new List<int>() { 1, 2, 3, 4 };
        }
    }

    public class EADataObject
    {
        public Dictionary<string, string> EAData { get; } = new Dictionary<string, string>();
    }

    public static class EADataDictionary
    {
        public static Dictionary<string, EADataObject> EADataDic_H { get; } = new Dictionary<string, EADataObject>()
        {
            ["0"] = Layout("0,0,1,1"),
            ["1"] = Layout("0,0,0.5,1", "0.5,0,1,1"),
            ["2"] = Layout("0,0,0.333,1", "0.333,0,0.667,1", "0.667,0,1,1"),
            ["3"] = Layout("0,0,0.5,0.5", "0.5,0,1,0.5", "0,0.5,0.5,1", "0.5,0.5,1,1"),
            ["1000"] = Layout("0,0,0.5,1", "0.5,0,1,1", "0.25,0.25,0.75,0.75"),
        };

        public static Dictionary<string, EADataObject> EADataDic_V { get; } = new Dictionary<string, EADataObject>()
        {
            ["0"] = Layout("0,0,1,1"),
            ["1"] = Layout("0,0,1,0.5", "0,0.5,1,1"),
            ["2"] = Layout("0,0,1,0.333", "0,0.333,1,0.667", "0,0.667,1,1"),
            ["3"] = Layout("0,0,0.5,0.5", "0.5,0,1,0.5", "0,0.5,0.5,1", "0.5,0.5,1,1"),
            ["1000"] = Layout("0,0,1,0.5", "0,0.5,1,1", "0.25,0.25,0.75,0.75"),
        };

        private static EADataObject Layout(params string[] zones)
        {
            EADataObject layout = new EADataObject();
            for (int i = 0; i < zones.Length; i++)
                layout.EAData.Add(i.ToString(), zones[i]);
            return layout;
        }
    }
}
