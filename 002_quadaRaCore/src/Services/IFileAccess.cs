/*
 * File-system abstraction: append text, enumerate and resolve bundled asset files, open read and
 * write streams, combine and absolutize paths, list folder contents, query existence, size and
 * last UTC write time, create folders and delete files.
 */
using System.Collections.Generic;
using System.IO;

namespace quadaRa.Core.Services
{
	public interface IFileAccess
	{
		void AppendFile(string folder, string fileName, string data);

		IEnumerable<string> GetAssetFilePaths(string folder, string fileType);

		string GetAssetFilePath(string path);

		string GetFileName(string path);

		Stream OpenWrite(string path);

		Stream OpenRead(string path);

		string AbsolutePath(string path);

		string PathCombine(params string[] paths);

		IEnumerable<string> GetFilesIn(string folderPath);

		System.DateTime GetLastWriteTimeUtc(string path);
		
		bool Exists(string path);

		void EnsureFolderExists(string folderPath);

		void DeleteFile(string path);

		long GetSize(string path);
	}
}
