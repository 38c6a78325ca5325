namespace Sync.Desktop.Mac
{
    public static class CopyPasteSelectorNames
    {
        /// <summary>
        /// Cut Action Selector Name
        /// </summary>
        public const string Cut = "cut:";

        /// <summary>
        /// Copy Action Selector Name
        /// </summary>
        public const string Copy = "copy:";

        /// <summary>
        /// Paste Action Selector Name
        /// </summary>
        public const string Paste = "paste:";

        /// <summary>
        /// Undo Action Selector Name
        /// </summary>
        public const string Undo = "undo:";

        /// <summary>
        /// Select All Action Selector Name
        /// </summary>
        public const string SelectAll = "selectAll:";

        /// <summary>
        /// Redo Action Selector Name
        /// </summary>
        public const string Redo = "redo:";
    }
}
