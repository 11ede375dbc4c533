namespace SnapWpfLibrary.AppWindowSnap.MVVM.DefinedEnum
{
    /// <summary>
    /// Slot 0 of a DoJob request, slot 1 of a DoShiftJob request.
    /// </summary>
    public enum SnapJob
    {
        UpdateDisplaysInfo,
        ShowAppWindowSnapBand,
        HideAppWindowSnapBand,
        UpdateDisplayInfoAndMRULayouts,
        UpdateAllDisplaysSpanArea,
    }

    /// <summary>
    /// Whether a band zone stands for a display on the display map or for a zone of an MRU layout.
    /// </summary>
    public enum LayoutType
    {
        Display,
        EA_MRU,
    }
}
