/*
 * Base for file access where a subclass supplies BasePath and the asset lookups. Each public
 * method first passes its path through AbsolutePath, so rooted paths are used as they are and
 * relative ones are resolved under BasePath, and then calls System.IO.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace quadaRa.Core.Services
{
	public abstract class BaseFileAccess : IFileAccess
	{
		protected abstract string BasePath { get; }

		public abstract IEnumerable<string> GetAssetFilePaths(string folder, string fileType);

		public abstract string GetAssetFilePath(string path);

		/// <summary>
		/// Creates the folder first, so a file can be written into a folder that did not exist yet.
		/// An existing file gets the data appended; otherwise a new file is created holding the
		/// data.
		/// </summary>
		public void AppendFile(string folder, string fileName, string data)
		{
			var absoluteFolderPath = AbsolutePath(folder);

			EnsureFolderExists(absoluteFolderPath);

			var absoluteFilePath = PathCombine(absoluteFolderPath, fileName);

			if (Exists(absoluteFilePath))
			{
				AppendAllText(absoluteFilePath, data);
			}
			else
			{
				WriteAllText(absoluteFilePath, data);
			}

		}

		private static void AppendAllText(string path, string data)
		{
			File.AppendAllText(path, data);
		}

		private static void WriteAllText(string path, string data)
		{
			File.WriteAllText(path, data);
		}

        public string GetFileName(string path)
        {
            return Path.GetFileName(AbsolutePath(path));
        }
        
		/// <summary>
		/// File.OpenWrite opens an existing file without truncating it, so any bytes past what the
		/// caller writes stay in the file.
		/// </summary>
		public Stream OpenWrite(string path)
		{
			return File.OpenWrite(AbsolutePath(path));
		}

        public Stream OpenRead(string path)
        {
            return File.OpenRead(AbsolutePath(path));
        }

		/// <summary>
		/// Example: with BasePath "/data", the path "logs" becomes "/data/logs", while "/tmp/x" is
		/// returned unchanged.
		/// </summary>
		public string AbsolutePath(string path)
		{
            if (Path.IsPathRooted(path))
			    return path;

            return PathCombine(BasePath, path);
		}

		public string PathCombine(params string[] paths)
		{
			return Path.Combine(paths);
		}

		public IEnumerable<string> GetFilesIn(string folderPath)
		{
			var absolute = AbsolutePath(folderPath);

			return Directory.GetFiles(absolute);
		}

        public DateTime GetLastWriteTimeUtc(string path)
        {
            return File.GetLastWriteTimeUtc(AbsolutePath(path));
        }

        public bool Exists(string path)
		{
			path = AbsolutePath(path);

            return File.Exists(path) || Directory.Exists(path);
		}

		public void EnsureFolderExists(string folderPath)
		{
			var absolute = AbsolutePath(folderPath);

			if (!Directory.Exists(absolute))
			{
                // Throws if the DirectoryInfo returned by CreateDirectory still reports that the
                // folder does not exist.
                if (!Directory.CreateDirectory(absolute).Exists)
                    throw new FileNotFoundException("could not create folder: " + absolute);
			}
		}

		public void DeleteFile(string path)
		{
            File.Delete(AbsolutePath(path));
		}

		public long GetSize(string path)
		{
            var f = new FileInfo(AbsolutePath(path));
			return f.Length;
		}
	}
}
