using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Content;
using Android.Util;
using MiroNor.Common.Annotations;
using MiroNor.Common.Application.Permissions;
using MiroNor.Common.Droid.Application.Permissions;
using MiroNor.Common.Extensions;
using MiroNor.Common.Log;
using Path = System.IO.Path;

namespace MiroNor.Common.Droid.Log
{
	/// <inheritdoc />
	/// <summary>
	/// Represent a file manager that resolves <see cref="IFileManager"/> in an Android files storage.
	/// </summary>
	public sealed class ExternalStorageFileManager : IFileManager
	{
		private readonly string _path;
		private readonly IPermissionManager _permissionManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="ExternalStorageFileManager"/> class.
		/// </summary>
		///  <param name="context">The <see cref="Context" /> to use to access the files storage.</param>
		/// <param name="permissionManager">The <see cref="IPermissionManager"/> to check if permissions are granted in order to use external storage.</param>
		/// <param name="relativePath">The relative path within the files storage.</param>
		public ExternalStorageFileManager([NotNull] Context context, [NotNull] IPermissionManager permissionManager, [NotNull] string relativePath)
		{
			_permissionManager = permissionManager;

			// GetExternalFilesDir(null) is the app-specific external directory. relativePath is
			// appended to it, and every file name below is resolved against _path.
			_path = Path.Combine(context.GetExternalFilesDir(null).AbsolutePath, relativePath);

			// The directory is only created here when both permissions are granted. Otherwise
			// TryCreate creates it later, once write permission exists.
			if (HasReadWritePermission())
			{
				AndroidLogCatWarn("[Ctor] Has read-write permissions");
				EnsurePathExists(_path);
				return;
			}

			AndroidLogCatWarn("[Ctor] No read-write permissions");
		}

		/// <summary>
		/// Tries to create a file in the files storage with a given name.
		/// </summary>
		/// <param name="fileName">The name.</param>
		/// <param name="textWriter">The result <see cref="TextWriter"/>.</param>
		/// <returns>The <see cref="bool" />.</returns>
		public bool TryCreate(string fileName, out TextWriter textWriter)
		{
			if (!HasWritePermission())
			{
				textWriter = null;
				return false;
			}

			var filePath = Path.Combine(_path, fileName);
			// Directory creation errors are only logged. A missing directory then shows up as the
			// FileStream exception caught below.
			EnsurePathExists(_path);

			try
			{
				// FileMode.Create truncates an existing file with the same name. Sharing
				// Read|Write lets TryRead open the file while this writer still holds it.
				var fileStream = new FileStream(
					filePath,
					FileMode.Create,
					FileAccess.Write | FileAccess.Read,
					FileShare.Write | FileShare.Read);

				// Synchronized serialises concurrent writes, and AutoFlush pushes each write to
				// the file. The returned writer owns the stream, so the caller must dispose it to
				// release the file.
				textWriter = TextWriter.Synchronized(new StreamWriter(fileStream)
				{
					AutoFlush = true
				});
			}
			catch (Exception e)
			{
				AndroidLogCatWarn($"[TryCreate] `{fileName}` in `{_path}`. {e.GetDescriptiveMessage()}");
				textWriter = null;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Tries to delete a file within the files storage with a given name.
		/// </summary>
		/// <param name="fileName">The name.</param>
		/// <returns>The <see cref="bool" />.</returns>
		public bool TryDelete(string fileName)
		{
			if (!HasWritePermission())
			{
				return false;
			}

			var filePath = Path.Combine(_path, fileName);

			try
			{
				// A file that is already absent counts as deleted, so repeated calls return true.
				if (!File.Exists(filePath))
				{
					// Considers as success if the file doesn't exist.
					return true;
				}

				File.Delete(filePath);
			}
			catch (Exception e)
			{
				AndroidLogCatWarn($"[TryDelete] `{fileName}` from `{_path}`. {e.GetDescriptiveMessage()}");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Tries to get all files within the files storage that matches a given pattern.
		/// </summary>
		/// <param name="searchPattern">The pattern to match.</param>
		/// <param name="files">The result names collection.</param>
		/// <returns>The <see cref="bool" />.</returns>
		public bool TryGetFiles(string searchPattern, out IEnumerable<string> files)
		{
			if (!HasReadPermission())
			{
				files = null;
				return false;
			}

			try
			{
				// Only bare file names are returned, without _path, so they can be passed straight
				// to TryRead or TryDelete. searchPattern follows the wildcard rules of
				// Directory.EnumerateFiles.
				files = Directory
					.EnumerateFiles(_path, searchPattern)
					.Select(Path.GetFileName);
			}
			catch (Exception e)
			{
				AndroidLogCatWarn($"[TryGetFiles] `{searchPattern}` from `{_path}`. {e.GetDescriptiveMessage()}");
				files = null;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Tries to read the content of a file from the files storage with a given name.
		/// </summary>
		/// <param name="fileName">The name.</param>
		/// <param name="content">The read content.</param>
		/// <returns>The <see cref="bool" />.</returns>
		public bool TryRead(string fileName, out byte[] content)
		{
			// Blank names are rejected early; an empty name would combine to the directory itself.
			if (!HasReadPermission() || string.IsNullOrWhiteSpace(fileName))
			{
				content = null;
				return false;
			}

			try
			{
				var filePath = Path.Combine(_path, fileName);

				// The share flags match TryCreate, so a file still open for writing can be read.
				using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read | FileAccess.Write, FileShare.Write | FileShare.Read))
				using (var memoryStream = new MemoryStream())
				{
					// The buffer is sized from the length at open time. The loop reads until Read
					// returns 0, so data appended meanwhile is also picked up. An empty file gives
					// an empty array.
					var buffer = new byte[fileStream.Length];

					int bytesRead;
					while ((bytesRead = fileStream.Read(buffer, 0, buffer.Length)) > 0)
					{
						memoryStream.Write(buffer, 0, bytesRead);
					}

					content = memoryStream.ToArray();
				}
			}
			catch (Exception e)
			{
				AndroidLogCatWarn($"[TryRead] `{fileName}` from `{_path}`. {e.GetDescriptiveMessage()}");
				content = null;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Ensures that a path exists.
		/// </summary>
		/// <param name="path">The absolute path to check.</param>
		private void EnsurePathExists(string path)
		{
			if (Directory.Exists(path))
			{
				return;
			}

			try
			{
				Directory.CreateDirectory(path);
			}
			catch (Exception e)
			{
				AndroidLogCatWarn($"[EnsurePathExists] `{path}`. {e.GetDescriptiveMessage()}");
			}
		}

		/// <summary>
		/// Determines if read is permitted.
		/// </summary>
		/// <returns>The <see cref="bool"/>.</returns>
		private bool HasReadPermission()
		{
			// .Result blocks the calling thread until the permission check completes, and every
			// public method waits here.
			return _permissionManager.IsGranted(Permission.ReadExternalStorage, CancellationToken.None).Result;
		}

		/// <summary>
		/// Determines if write is permitted.
		/// </summary>
		/// <returns>The <see cref="bool"/>.</returns>
		private bool HasWritePermission()
		{
			return _permissionManager.IsGranted(Permission.WriteExternalStorage, CancellationToken.None).Result;
		}

		/// <summary>
		/// Determines if read and write is permitted.
		/// </summary>
		/// <returns>The <see cref="bool"/>.</returns>
		private bool HasReadWritePermission()
		{
			return HasReadPermission() && HasWritePermission();
		}

		/// <summary>
		/// Writes the message to android logcat.
		/// </summary>
		/// <param name="message">The message.</param>
		private void AndroidLogCatWarn(string message)
		{
			// The full type name is used as the logcat tag.
			Android.Util.Log.Warn(GetType().FullName, message);
		}
	}
}
