using System;
using System.IO;
using Java.Lang;
using MiroNor.Common.SQLite;
using MiroNor.Common.Annotations;

namespace MiroNor.Common.Droid.Data
{
	/// <inheritdoc cref="ISQLiteProvider" />
	/// <summary>
	/// Represents an SQLite provider.
	/// </summary>
	public sealed class SQLiteProvider : ISQLiteProvider
	{
		private readonly string _databaseName;

		/// <summary>
		/// Initializes a new instance of the <see cref="SQLiteProvider"/> class.
		/// </summary>
		/// <param name="databaseName">The database name.</param>
		/// <exception cref="ArgumentNullException">Thrown when any condition is met.
		/// 1. <paramref name="databaseName"/> is <see langword="null" />.</exception>
		public SQLiteProvider([NotNull] string databaseName)
		{
			// Whitespace-only names are rejected as well. Such a non-null name still raises
			// ArgumentNullException.
			if (string.IsNullOrWhiteSpace(databaseName))
			{
				throw new ArgumentNullException(nameof(databaseName));
			}

			_databaseName = databaseName;
		}

		/// <summary>
		/// Gets the absolute path of each SQLite database.
		/// </summary>
		/// <remarks>
		/// iOS: default App Library, e.g. "/var/mobile/Containers/Data/Application/3D427846-FB0A-430B-804F-0B9AEB8AC6BF/Library/mydb.db3".
		/// Android: default Files folder, which is: "/data/data/[app package id]/files/mydb.db3"
		/// Windows Phone: default App Library, e.g. "C:\Data\Users\Public\Writable\Documents\mydb.db3".
		/// UWP: default App Library, e.g. "C:\Data\Users\Public\Writable\Documents\mydb.db3".
		/// </remarks>
		/// <returns>The <see cref="string"/>.</returns>
		public string GetDatabasePath()
		{
			// Personal maps to the app's files folder on Android. If the name is rooted,
			// Path.Combine returns the name alone.
			return Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), _databaseName);
		}
	}
}
