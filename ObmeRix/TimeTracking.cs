/*
 * Turns per-file analysis times into two CSV reports next to a given output path. Write feeds each
 * (path, time) pair to an Explorer, which builds a folder tree from the path's directory parts and
 * adds each file's time to its own folder. CalculateTime then adds child folder totals upward so
 * every folder holds the time of everything below it, and WriteToFile writes one report of file
 * times and one of folder totals, each sorted by path. CalculateTime must run exactly once before
 * WriteToFile, since a second run adds child totals again.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BelraVex.ObmeRix
{
    internal class TimeTracking
    {
        /// <summary>
        /// Data comes from a ConcurrentBag, whose order is not fixed; the reports don't depend on
        /// it since WriteToFile sorts by path.
        /// </summary>
        public void Write(string outLogFilePath, ConcurrentBag<Tuple<string, TimeSpan>> data)
        {
            var trackingDatas = new List<TimeTrackingData>();
            foreach (var item in data)
            {
                trackingDatas.Add(new TimeTrackingData(item.Item1, item.Item2));
            }

            var explorer = new Explorer();
            foreach (var file in trackingDatas)
            {
                explorer.AddFile(file);
            }
            explorer.CalculateTime();
            explorer.WriteToFile(outLogFilePath);
        }
    }

    internal class TimeTrackingData
    {
        public string Path;
        public TimeSpan AnalyzeTime;

        public TimeTrackingData(string filePath, TimeSpan analyzeTime)
        {
            Path = filePath;
            AnalyzeTime = analyzeTime;
        }
    }

    internal class Explorer
    {
        /// <summary>
        /// Tree root; its full path is empty, so its name never appears in the reports, and after
        /// CalculateTime its time is the total of all files.
        /// </summary>
        private Folder _root = new Folder("root", null);
        private const string _fileFilesName = ".FileStats.csv";
        private const string _fileDirectoriesName = ".DirStats.csv";

        public void AddFile(TimeTrackingData file)
        {
            // Files with no path are left out of every total.
            if (String.IsNullOrEmpty(file.Path))
            {
                return;
            }

            // Walks down from the outermost directory, e.g. 'src\a\b.cpp' gives the parts 'src'
            // then 'a', creating folders as needed; a path without a directory puts the file
            // straight under the root.
            var dirs = GetDirectoriesName(Path.GetDirectoryName(file.Path));
            var curentNode = _root;
            foreach (var dir in dirs.Where(e => !String.IsNullOrEmpty(e)))
            {
                curentNode = GetOrCreateFolderForFile(curentNode, dir);
            }

            curentNode.Files.Add(file);
            // Until CalculateTime runs, a folder's Time counts only its own files.
            curentNode.Time += file.AnalyzeTime;
        }

        /// <summary>
        /// Splits a directory path from the innermost part outward onto a stack, so popping yields
        /// the outermost part first; e.g. 'src\a' pushes 'a', then 'src'.
        /// </summary>
        private Stack<string> GetDirectoriesName(string filePath)
        {
            var dirs = new Stack<string>();
            while (!String.IsNullOrEmpty(filePath) && !String.IsNullOrWhiteSpace(filePath))
            {
                var dir = Path.GetFileName(filePath);
                // An empty name means filePath is a root such as a drive, which is pushed whole
                // and ends the walk.
                if (dir == String.Empty)
                {
                    // Add disk
                    dirs.Push(filePath);
                    break;
                }
                dirs.Push(dir);
                filePath = Path.GetDirectoryName(filePath);
            }

            return dirs;
        }

        /// <summary>
        /// Folder names are matched by the Dictionary's default ordinal, case-sensitive comparison,
        /// so 'Src' and 'src' become separate folders.
        /// </summary>
        private Folder GetOrCreateFolderForFile(Folder curentNode, string folderName)
        {
            if (curentNode.Childs.TryGetValue(folderName, out Folder folder))
            {
                return folder;
            }

            var child = new Folder(folderName, curentNode);
            curentNode.Childs.Add(folderName, child);
            return child;
        }

        public void CalculateTime()
        {
            _root.Time = CalculateTime(_root);
        }

        /// <summary>
        /// Post-order sum: each child's total is computed first and then added to its parent.
        /// </summary>
        private TimeSpan CalculateTime(Folder curentNode)
        {
            foreach (var child in curentNode.Childs)
            {
                curentNode.Time += CalculateTime(child.Value);
            }
            return curentNode.Time;
        }

        public void WriteToFile(string outPlogPath)
        {
            // Report names append fixed suffixes to the given path, e.g. 'out.plog' gives
            // 'out.plog.FileStats.csv' and 'out.plog.DirStats.csv'; existing ones are deleted
            // first.
            var fileName = outPlogPath + _fileFilesName;
            var dirName = outPlogPath + _fileDirectoriesName;
            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }
            if (File.Exists(dirName))
            {
                File.Delete(dirName);
            }

            CreateContent(_root, out List<string> folders, out List<string> files);
            // With no files, the file report holds only a notice line and no CSV header.
            if (!files.Any())
            {
                using (StreamWriter sw = File.CreateText(fileName))
                {
                    sw.WriteLine("No files were found for analysis.");
                }
            }
            else
            {
                using (StreamWriter sw = File.CreateText(fileName))
                {
                    sw.WriteLine("File,Time");
                    foreach (var file in files)
                    {
                        sw.WriteLine(file);
                    }
                }
            }

            if (!folders.Any())
            {
                using (StreamWriter sw = File.CreateText(dirName))
                {
                    sw.WriteLine("No directories were found for analysis.");
                }
            }
            else
            {
                using (StreamWriter sw = File.CreateText(dirName))
                {
                    sw.WriteLine("Directory,Time");
                    foreach (var folder in folders)
                    {
                        sw.WriteLine(folder);
                    }
                }
            }
        }

        private void CreateContent(Folder root, out List<string> folders, out List<string> files)
        {
            files = CreateContent(root, GetAllFiles);
            folders = CreateContent(root, GetAllFolders);
            if (folders.Any())
            {
                // The root's path is empty, so its line sorts first and reads ',<total>'; the
                // prefix turns it into 'Total time,<total>'.
                folders[0] = folders[0].Insert(0, "Total time");
            }
        }

        private List<string> CreateContent(Folder folder, Func<List<TimeTrackingData>, Folder, List<TimeTrackingData>> GetAllElements)
        {
            var elements = GetAllElements(new List<TimeTrackingData>(), folder);
            // Sorted by string.CompareTo, which is culture-sensitive.
            elements.Sort((x, y) => x.Path.CompareTo(y.Path));
            var resultElements = new List<string>();
            foreach (var element in elements)
            {
                // Hours are whole total hours, so durations of a day or more don't wrap; e.g. 1
                // day 2 h 3 min 4.5 s gives '26:03:04.500'.
                var time = $"{(int)element.AnalyzeTime.TotalHours:00}:{element.AnalyzeTime.Minutes:00}:{element.AnalyzeTime.Seconds:00}.{element.AnalyzeTime.Milliseconds:000}";
                resultElements.Add(element.Path + "," + time);
            }
            return resultElements;
        }

        /// <summary>
        /// Depth-first: a folder's own files come before those of its children, all added to the
        /// one list passed in.
        /// </summary>
        private List<TimeTrackingData> GetAllFiles(List<TimeTrackingData> files, Folder folder)
        {
            foreach (var innerFile in folder.Files)
            {
                files.Add(innerFile);
            }

            foreach (var child in folder.Childs)
            {
                GetAllFiles(files, child.Value);
            }
            return files;
        }

        /// <summary>
        /// Adds one entry per folder, root included, carrying its full path and its time as
        /// CalculateTime left it.
        /// </summary>
        private List<TimeTrackingData> GetAllFolders(List<TimeTrackingData> contents, Folder folder)
        {
            contents.Add(new TimeTrackingData(folder.GetFullPath(), folder.Time));
            foreach (var child in folder.Childs)
            {
                GetAllFolders(contents, child.Value);
            }

            return contents;
        }
    }

    internal class Folder
    {
        public String Name;
        public Folder Parent;
        public TimeSpan Time;
        public Dictionary<string, Folder> Childs = new Dictionary<string, Folder>();
        public List<TimeTrackingData> Files = new List<TimeTrackingData>();

        public Folder(string name, Folder parent)
        {
            Name = name;
            Parent = parent;
        }

        /// <summary>
        /// Joins the names from the top folder below the root down to this one, each followed by
        /// the platform separator, e.g. folders 'src' and 'a' give 'src\a\' on Windows; the root
        /// gives an empty string.
        /// </summary>
        public string GetFullPath()
        {
            if (Parent == null)
            {
                return String.Empty;
            }

            var currentNode = Parent;
            var path = new List<string>() { Name };
            while (currentNode.Parent != null)
            {
                path.Add(currentNode.Name);
                currentNode = currentNode.Parent;
            }

            var fullPath = new StringBuilder();
            for (int i = path.Count - 1; i >= 0; i--)
            {
                fullPath.Append(path[i] + Path.DirectorySeparatorChar);
            }

            return fullPath.ToString();
        }
    }
}
