namespace SnapWpfLibrary.AppWindowSnap.MVVM.Model
{
    /// <summary>
    /// A layout of zones; LayoutName is the band canvas it is previewed on ("MRU_1" to "MRU_4"),
    /// and an ID of 1000 or more marks a layout whose zones overlap.
    /// </summary>
    public class EALayout
    {
        public int LayoutID { get; set; }
        public string LayoutName { get; set; } = "";
        public List<EALayoutZoneRatio> RatioZones { get; set; } = new List<EALayoutZoneRatio>();
    }

    /// <summary>
    /// A zone's edges as fractions of the working area: (0.5, 0, 1, 1) is the right half.
    /// </summary>
    public class EALayoutZoneRatio
    {
        public int ID { get; set; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public double Area()
        {
            return (Right - Left) * (Bottom - Top);
        }
    }
}
