/*
 * Keeps up to ten file paths with the newest first. The list is loaded from a StringCollection and
 * copied back into a new one for storage.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Dalmemex.Common.Wpf
{
    /// <summary>
    /// Список последних открытых файлов, новые - первыми.
    /// </summary>
    public class RecentFiles
    {
        private const int MaxCount = 10;

        /// <summary> Пути к файлам для меню. </summary>
        public ObservableCollection<string> Files { get; } = new ObservableCollection<string>();

        /// <summary>
        /// A null collection gives an empty list. The loaded paths are not trimmed to MaxCount
        /// until the next AddRecentFile.
        /// </summary>
        public RecentFiles(StringCollection recentFileList)
        {
            if (recentFileList != null)
                foreach (var path in recentFileList)
                    Files.Add(path);
        }

        public void AddRecentFile(string path)
        {
            // Removing the path first moves a reopened file to the front instead of listing it
            // twice.
            Files.Remove(path);
            Files.Insert(0, path);
            // Example: with ten entries and a new path inserted at 0, Count is 11 and the oldest
            // entry at index 10 is dropped.
            while (Files.Count > MaxCount)
                Files.RemoveAt(MaxCount);
        }

        public StringCollection GetRecentFileList()
        {
            var list = new StringCollection();
            foreach (var path in Files)
                list.Add(path);
            return list;
        }
    }
}
