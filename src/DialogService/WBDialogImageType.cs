namespace Telritor.DialogService
{
    /// <summary>
    /// Image To Be Applied In Dialog
    /// </summary>
    public enum WBDialogImageType
    {
        // image types
        Question = 0,
        /// <summary>
        /// Values after Question are implicit (1-3), so reordering members renumbers them.
        /// </summary>
        Exclamation,
        Error,
        Information
    }
}
