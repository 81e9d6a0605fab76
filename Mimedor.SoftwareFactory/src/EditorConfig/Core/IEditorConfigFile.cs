namespace EditorConfig.Core
{
    /// <summary>
    /// Describes one editorconfig file found while searching directories for settings.
    /// </summary>
    public interface IEditorConfigFile
    {
        /// <summary>
        /// The directory the file is located in
        /// </summary>
        public string Directory { get; }
        /// <summary>
        /// The full file name
        /// </summary>
        public string FileName { get; }
        /// <summary>
        /// A cache key for the file that is unique enough to make sure
        /// the correct file is fetched from the cache when needed
        /// </summary>
        public string CacheKey { get; }
        /// <summary>
        /// Whether or not the file is considered the root editorconfig file
        /// </summary>
        public bool IsRoot { get; }
    }
}
