namespace Onboard.UI.Analytics
{
    /// <summary> This enum contains all of the actions associated with the track events we are tracking in the tool.</summary>
    public enum Actions
    {
        /// <summary>
        /// Member names become path segments in event names, so renaming one renames its events.
        /// </summary>
        View,
        Create,
        Delete,
        Edit
    }
}
