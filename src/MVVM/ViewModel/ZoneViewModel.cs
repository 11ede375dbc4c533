using SnapWpfLibrary.AppWindowSnap.MVVM.DefinedEnum;

namespace SnapWpfLibrary.AppWindowSnap.MVVM.ViewModel
{
    /// <summary>
    /// One zone of a band canvas: a display on the display map (ZoneId is its OS display index,
    /// TextContent its number for show) or a zone of an MRU layout.
    /// </summary>
    public class ZoneViewModel
    {
        public int ZoneId { get; set; }
        public string ParentCanvasName { get; set; } = "";
        public LayoutType Type { get; set; }
        public string TextContent { get; set; } = "";
        public bool IsBelongOverlapLayout { get; set; }
    }
}
