namespace Telritor.DialogService
{
    /// <summary>
    /// Result Enum
    /// </summary>
    public enum WBDialogResult
    {
        //  results
        OK = 0,
        /// <summary>
        /// Cancel, Yes and No take 1-3 implicitly, so inserting or reordering members shifts their
        /// numbers.
        /// </summary>
        Cancel,
        Yes,
        No
    }
}
