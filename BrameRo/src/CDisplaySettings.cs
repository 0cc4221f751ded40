namespace BrameRo
{
    #region CDS
    /// <summary>
    /// Flag values for a display-settings change call; the values must match the platform
    /// constants.
    /// </summary>
    internal enum CDSFlags
    {
        CDS_TEST = 0x00000002,
        CDS_VIDEOPARAMETERS = 0x00000020,
        CDS_RESET = 0x40000000
    }
    #endregion
    #region CDSRet
    /// <summary>
    /// Result codes of a display-settings change; zero is success and negatives are failures.
    /// </summary>
    internal enum CDSRet
    {
        DISP_CHANGE_SUCCESSFUL = 0,
        DISP_CHANGE_RESTART = 1,
        DISP_CHANGE_FAILED = -1,
        DISP_CHANGE_BADMODE = -2,
        DISP_CHANGE_NOTUPDATED = -3,
        DISP_CHANGE_BADFLAGS = -4,
        DISP_CHANGE_BADPARAM = -5
    }
    #endregion
    #region DM_Fields
    public enum DM_Fields
    {
        DM_DISPLAYORIENTATION = 0x00800000,
        DM_DISPLAYQUERYORIENTATION = 0x01000000
    }
    #endregion
    #region DM_Orient
    /// <summary>
    /// Orientation of a printed page in the display settings; no value is used here.
    /// </summary>
    public enum DM_Orient : short
    {
    }
    #endregion
    #region DisplayModeOrient
    /// <summary>
    /// Screen rotation; the values must match the platform constants.
    /// </summary>
    public enum DisplayModeOrient : uint
    {
        DMDO_0 = 0,
        DMDO_90 = 1,
        DMDO_180 = 2,
        DMDO_270 = 4
    }
    #endregion
}
