using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Mimedor.BralaVo.Agent.Services.FileWatching
{
    /// <summary>
    /// Describes one directory or file to watch; instances come only from the static factories.
    /// </summary>
    public class WatchCriteria
    {
        /// <summary>
        /// By default, watches create, delete and rename of files and folders plus content writes,
        /// but not attribute or size changes.
        /// </summary>
        private const NotifyFilters DefaultNotifyFilters = NotifyFilters.FileName
                                                           | NotifyFilters.DirectoryName
                                                           | NotifyFilters.LastWrite;

        /// <summary>
        /// Shared "*.*" filter used whenever no pattern is given, so the criteria always hold at
        /// least one filter.
        /// </summary>
        private static readonly IReadOnlyCollection<string> DefaultFilter = new[] { "*.*" };

        /// <summary>
        /// A null or empty single pattern becomes null, which the next constructor turns into the
        /// default filter.
        /// </summary>
        private WatchCriteria(string path, string filter, bool includeSubFolders, NotifyFilters notifyFilters)
            : this(path, string.IsNullOrEmpty(filter) ? null : new[] { filter }, includeSubFolders, notifyFilters)
        {
        }

        private WatchCriteria(string path, IReadOnlyCollection<string> filters, bool includeSubFolders,
            NotifyFilters notifyFilters)
        {
            Path = path;
            // An empty collection is treated the same as null, so watching with no filters means
            // watching every file.
            Filters = filters == null || !filters.Any() ? DefaultFilter : filters;
            IncludeSubFolders = includeSubFolders;
            NotifyFilters = notifyFilters;
        }

        /// <summary>
        ///     Creates a criteria for all files in a directory.
        /// </summary>
        /// <param name="path">The directory to be watched.</param>
        /// <param name="includeSubFolders">include subfolders in the watch criteria.</param>
        /// <param name="notifyFilters"><see cref="System.IO.NotifyFilters"/> to be used.</param>
        /// <returns>A criteria based upon whole directory.</returns>
        public static WatchCriteria Directory(string path, bool includeSubFolders,
            NotifyFilters notifyFilters = DefaultNotifyFilters)
        {
            // The empty pattern falls through to the default "*.*" filter.
            return new WatchCriteria(path, string.Empty, includeSubFolders, notifyFilters);
        }

        /// <summary>
        ///     Creates a criteria for a subset of files in a directory.
        /// </summary>
        /// <param name="path">The directory to be watched.</param>
        /// <param name="includeSubFolders">include subfolders in the watch criteria.</param>
        /// <param name="matchPattern">
        ///     filename or match pattern to match on.
        ///     This is a simple filter, not the full Regex functionality.
        /// </param>
        /// <param name="notifyFilters"><see cref="System.IO.NotifyFilters"/> to be used.</param>
        /// <returns>A criteria based upon a single file pattern.</returns>
        public static WatchCriteria Directory(string path, bool includeSubFolders, string matchPattern,
            NotifyFilters notifyFilters = DefaultNotifyFilters)
        {
            return new WatchCriteria(path, matchPattern, includeSubFolders, notifyFilters);
        }

        /// <summary>
        ///     Creates a criteria for a subset of files in a directory.
        /// </summary>
        /// <param name="path">The directory to be watched.</param>
        /// <param name="includeSubFolders">include subfolders in the watch criteria.</param>
        /// <param name="matchPatterns">
        ///     A collection of filenames/match patterns to match on.
        ///     This is a simple filter, not the full Regex functionality.
        /// </param>
        /// <param name="notifyFilters"><see cref="System.IO.NotifyFilters"/> to be used.</param>
        /// <returns>A criteria based upon the list of single file patterns.</returns>
        public static WatchCriteria Directory(string path, bool includeSubFolders,
            IReadOnlyCollection<string> matchPatterns, NotifyFilters notifyFilters = DefaultNotifyFilters)
        {
            return new WatchCriteria(path, matchPatterns, includeSubFolders, notifyFilters);
        }

        /// <summary>
        ///     Creates a criteria for a single file.
        /// </summary>
        /// <param name="fullFileName">The full path and filename to be watched.</param>
        /// <param name="notifyFilters"><see cref="System.IO.NotifyFilters"/> to be used.</param>
        /// <returns>A criteria based upon a single file.</returns>
        public static WatchCriteria File(string fullFileName, NotifyFilters notifyFilters = DefaultNotifyFilters)
        {
            // Splits a full file name into its folder and file name. For example "C:/a/b.txt"
            // watches folder "C:/a" with filter "b.txt", never including subfolders.
            return new WatchCriteria(Mimedor.BralaVo.CrossPlatform.IO.Path.GetDirectoryName(fullFileName),
                Mimedor.BralaVo.CrossPlatform.IO.Path.GetFileName(fullFileName),
                false, notifyFilters);
        }

        public string Path { get; }

        public IReadOnlyCollection<string> Filters { get; }

        public bool IncludeSubFolders { get; }

        public NotifyFilters NotifyFilters { get; }
    }
}
