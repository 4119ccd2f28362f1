/*
 * Wraps one SQLite database file path. Create makes the folder and the file by opening and closing
 * a write connection, then hands the repository to onCreated, or the exception to onError. Each
 * later open gives a fresh connection for the caller to dispose, and write opens fall back to
 * read-only when the repository was made ForRead.
 */
using System;
using System.IO;
using SQLite4Unity3d;

namespace Selririx.SQLite
{
	/// <summary>
	/// SQLiteのデータベースファイル1つ
	/// </summary>
	public class SQLiteRepository
	{
		private readonly string path;
		private readonly StorageUsage usage;

		private SQLiteRepository(string path, StorageUsage usage)
		{
			this.path = path;
			this.usage = usage;
		}

		public string Path
		{
			get { return path; }
		}

		/// <summary>
		/// データベースファイルを作り、作成後の処理(テーブル作成など)を行う
		/// </summary>
		public static void Create(string path, StorageUsage usage, Action<SQLiteRepository> onCreated, Action<Exception> onError)
		{
			try
			{
				string dir = System.IO.Path.GetDirectoryName(path);
				if (!string.IsNullOrEmpty(dir))
				{
					Directory.CreateDirectory(dir);
				}
				// Opening with the Create flag makes the file if it is missing, and the connection
				// is closed at once because the file only needs to exist.
				DirectOpenForWrite(path).Dispose();
				if (onCreated != null)
				{
					onCreated(new SQLiteRepository(path, usage));
				}
			}
			catch (Exception e)
			{
				// Exceptions thrown inside onCreated land in this catch too and are passed to
				// onError.
				if (onError != null)
				{
					onError(e);
				}
				else
				{
					throw;
				}
			}
		}

		public SQLiteConnection SQLiteOpenForRead()
		{
			return DirectOpenForRead(path);
		}

		public SQLiteConnection SQLiteOpenForWrite()
		{
			return usage == StorageUsage.ForWrite ? DirectOpenForWrite(path) : DirectOpenForRead(path);
		}

		/// <summary>
		/// 読み込み専用で開く(ファイルがなければ CannotOpen の SQLiteException)
		/// </summary>
		public static SQLiteConnection DirectOpenForRead(string path)
		{
			return new SQLiteConnection(path, SQLiteOpenFlags.ReadOnly);
		}

		/// <summary>
		/// 書き込みで開く(なければ作る)
		/// </summary>
		public static SQLiteConnection DirectOpenForWrite(string path)
		{
			return new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create);
		}
	}
}
