/*
 * Deletes a folder tree and adds the path and exception of each part it cannot remove to a
 * caller's list, without throwing. DeleteDirectoryTree first tries one recursive delete. If a file
 * is locked or access is denied, DeleteFilesInDirectoryTree walks the tree, clears read-only flags
 * and deletes files one by one. SafeDeleteDirectoryTree then retries the recursive delete, and
 * once more after a short pause. Recorded paths use forward slashes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mimedor.BralaVo.CrossPlatform.IO;
using Path = System.IO.Path;

namespace Mimedor.BralaVo.Packaging
{
	
	public class LocalResourceUtils
	{
		/// <summary>
		/// failedDeletes is only written when something fails. A folder that does not exist returns
		/// at once and leaves the list unchanged.
		/// </summary>
		public static void DeleteDirectoryTree(string folderPath, List<(string path, Exception ex)> failedDeletes)
		{
			if (!Directory.Exists(folderPath))
			{
				return;
			}

			var failedDelete = false;
			try
			{
				Directory.Delete(folderPath, true);
			}
			catch (DirectoryNotFoundException)
			{
				// The folder vanished between the Exists check and the delete, so nothing is left
				// to remove.
				return;
			}
			catch (IOException)
			{
				// This can happen if a file is locked
				failedDelete = true;
			}
			catch (UnauthorizedAccessException)
			{
				// A file could be read-only
				// try again with special handling
				failedDelete = true;
			}

			if (failedDelete)
			{
				// A failed file does not stop this walk, so the folder removal below still runs on
				// whatever remains.
				DeleteFilesInDirectoryTree(folderPath, failedDeletes);
				try
				{
					SafeDeleteDirectoryTree(folderPath);
				}
				catch (DirectoryNotFoundException)
				{

				}
				catch (PathTooLongException ex)
				{
					failedDeletes.Add((
					    PathHelper.EnsureUsesForwardSlashPathSeparator(folderPath, true), ex));
				}
				catch (UnauthorizedAccessException ex)
				{
					failedDeletes.Add((
						PathHelper.EnsureUsesForwardSlashPathSeparator(folderPath, true), ex));
				}
				catch (IOException ex)
				{
					failedDeletes.Add((
						PathHelper.EnsureUsesForwardSlashPathSeparator(folderPath, true), ex));
				}
			}
		}

		private static void SafeDeleteDirectoryTree(string folderPath)
		{
			try
			{
				Directory.Delete(folderPath, true);
			}
			catch (DirectoryNotFoundException)
			{
				return;
			}
			catch (IOException)
			{
				// AV in case its scanning it
				System.Threading.Thread.Sleep(500);
				// If this second attempt throws IOException, the exception reaches
				// DeleteFilesInDirectoryTree's caller, which records it against folderPath.
				Directory.Delete(folderPath, true);
			}
		}

		private static void DeleteFilesInDirectoryTree(string folderPath, List<(string path, Exception ex)> failedDeletes)
		{
			foreach (var subfolder in Directory.EnumerateDirectories(folderPath))
			{
				var di = new DirectoryInfo(subfolder);
				// Reparse-point subfolders are not descended into, so files reached only through a
				// link are left to the recursive delete.
				if (!di.Attributes.HasFlag(FileAttributes.ReparsePoint))
				{
					DeleteFilesInDirectoryTree(subfolder, failedDeletes);
				}
			}

			foreach (var file in Directory.EnumerateFiles(folderPath))
			{
				var path = Path.Combine(folderPath, Path.GetFileName(file));
				try
				{
					var attributes = File.GetAttributes(path);
					if (attributes.HasFlag(FileAttributes.ReadOnly))
					{
						// Clearing ReadOnly first keeps File.Delete from throwing
						// UnauthorizedAccessException on read-only files.
						attributes &= ~(FileAttributes.ReadOnly);
						File.SetAttributes(path, attributes);
					}

					File.Delete(path);
				}
				catch (PathTooLongException ex)
				{
					// The failure is recorded under the containing folderPath, not the file's own
					// path, and the loop moves on to the next file.
					failedDeletes.Add((PathHelper.EnsureUsesForwardSlashPathSeparator(folderPath, true), ex));
				}
				catch (UnauthorizedAccessException ex)
				{
					failedDeletes.Add((PathHelper.EnsureUsesForwardSlashPathSeparator(folderPath, true), ex));
				}
				catch (IOException ex)
				{
					failedDeletes.Add((PathHelper.EnsureUsesForwardSlashPathSeparator(folderPath, true), ex));
				}
			}
		}
	}
}
