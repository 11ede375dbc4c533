namespace SnapWpfLibrary.AppWindowSnap.MVVM.ViewModel
{
    /// <summary>
    /// A display's identify window: its OS display index, its number for show and its monitor
    /// area in screen pixels.
    /// </summary>
    public class IdentifyDisplayWindowViewModel
    {
        public int ID { get; set; }
        public int NumberForShow { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
