/*
 * Lists the button sets a dialog can offer, with OK at zero.
 */
namespace Telritor.DialogService
{
    /// <summary>
    /// WBDialogType
    /// </summary>
    public enum WBDialogType
    {
        #region properties

        //Types
        OK = 0,
        OKCancel,
        YesNo
        #endregion
    }
}
