/*
 * A plain data holder with three settable string properties, Model, ServiceTag and
 * ManufactureVenderSerial, carrying no logic or validation.
 */
namespace SnapWpfLibrary.AppWindowSnap
{
    public class MonitorRecordInSpanMode
    {
        /// <summary>姈嶨兜桶緊峈渣昜source GetModel()，蹈梓剿虽欺隴瑤</summary>
        public string Model { get; set; }
        /// <summary>姈嶨兜桶緊峈渣昜source GetServiceTag()，蹈梓剿虽欺隴瑤</summary>
        public string ServiceTag { get; set; }
        /// <summary>姈嶨兜桶緊峈渣昜source GetManufactureVenderSerial()，蹈梓剿虽欺隴瑤</summary>
        public string ManufactureVenderSerial { get; set; }
    }
}
