/*
 * Stores and reads records in SQLite files under the cache folder, one file per record class,
 * named after that class. Most reads open a read connection per call and treat a file that cannot
 * be opened as empty, giving a new record or an empty list. Writes create the file and table on
 * first use and run inside a transaction. The async variants run the same query through
 * SQLiteAsync and hand the result to callbacks on the main thread. Deletes work by key, by key
 * array, on a whole table, or by column equality built into parameterized SQL. Start must have set
 * cachePath before any path is built.
 */
using SQLite4Unity3d;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Selririx.Framework;
using Selririx.SQLite;
using UnityEngine;

/// <summary>
/// 局所的データベースにデータ管理をさせるユーティリティクラス
/// </summary>
namespace Selririx.Pocoran.Utils {
	public class Rdb:ApplicationMonoBehaviour<Rdb> {

		//キャッシュフォルダパス
		string cachePath;

		/// <summary>
		/// 初期化処理
		/// </summary>
		void Start () {
			// Until this runs cachePath is null, and the concatenation in localCachePath would
			// then yield a root path such as "/<TypeName>.db".
			this.cachePath = PersistenceUtility.GetAbsoluteCachePath();
		}

		/// <summary>
		/// ローカルデータベースのパスを取得する
		/// </summary>
		/// <param name="t">マスターデータのタイプ</param>
		/// <param name="_kind">区分(基本的に指定はしない"SC"IDのマスターの場合としてそのまま流用)</param>
		/// <returns>co:キャッシュフォルダのパス</returns>
		public string localCachePath(Type t, string _kind = null)
		{
			// Only the type's short name is used, with hyphens removed: cachePath "C:/cache" and
			// type FooRecord give "C:/cache/FooRecord.db".
			return cachePath
					+ "/"
					+ t.Name.Replace("-",string.Empty)
					+ ".db";
		}

		/// <summary>
		/// ローカルデータベースからPKでデータ取得
		/// </summary>
		/// <typeparam name="Record">データベースのレコードタイプ</typeparam>
		/// <param name="key">PKに指定する値</param>
		/// <returns>lc:データベースのレコード</returns>
		public Record GetDataByKey<Record>(long key) where Record : RecordBase, new()
		{
			// A missing file gives a default-constructed record, while an existing file with no
			// matching row gives whatever Find returns for a missing key, which is null in
			// sqlite-net.
			try {
				using (var conn = SQLiteRepository.DirectOpenForRead(localCachePath (typeof(Record)))) {
					return conn.Find<Record> (key);
				}
			} catch (SQLiteException err) {
				// Only CannotOpen is absorbed; every other SQLite error reaches the caller.
				if (err.Result == SQLite3.Result.CannotOpen) {
					return new Record();
				} else {
					throw err;
				}
			}
		}

		/// <summary>
		/// Runs the same lookup as GetDataByKey off the main thread; onSuccess then gets the record
		/// on the main thread, and non-CannotOpen errors go to SQLiteAsync's error path and from
		/// there to onError.
		/// </summary>
		public void GetDataByKeyAsync<Record>(long key, Action<Record> onSuccess, Action<Exception> onError = null) where Record : RecordBase, new()
		{
			SQLiteAsync.AddTaskAndMainThreadCallback<Record>(
				function: () => {
					// スレッドプールのスレッド上で実行。このスレッドで利用するDB接続は、スレッド毎にキャッシュされる。
					try {
						using (var conn = SQLiteRepository.DirectOpenForRead(localCachePath (typeof(Record)))) {
							return conn.Find<Record> (key);
						}
					} catch (SQLiteException err) {
						if (err.Result == SQLite3.Result.CannotOpen) {
							return new Record ();
						} else {
							throw err;
						}
					}
				}, 
				// メインスレッドで実行
				callback: (ret) => {
					// Both callbacks may be null, in which case the result or error is dropped.
					if (null != onSuccess) {
						onSuccess (ret);
					}
				},
				onError: (e) => {
					// Errorイベントを通知
					if (null != onError) {
						onError (e);
					}
				}
			);
		}

		/// <summary>
		/// ローカルデータベースからデータを取得する
		/// </summary>
		/// <typeparam name="Record">レコード</typeparam>
		/// <param name="predExpr">Whereで指定する条件</param>
		/// <returns>lc:データベースのレコードリスト</returns>
		public List<Record> GetDataSync<Record> (Expression<Func<Record, bool>> predExpr = null) where Record : RecordBase, new()
		{
			try {
				using (var conn = SQLiteRepository.DirectOpenForRead(localCachePath (typeof(Record)))) {
					// A null predicate returns every row; otherwise sqlite-net turns the
					// expression into a WHERE clause.
					if (predExpr == null) {
						return conn.Table<Record> ().ToList ();
					} else {
						return conn.Table<Record> ().Where (predExpr).ToList ();
					}
				}
			} catch (SQLiteException err) {
				if (err.Result == SQLite3.Result.CannotOpen) {
					return new List<Record>();
				} else {
					throw err;
				}
			}
		}

		/// <summary>
		/// Unlike GetDataSync, no SQLite error reaches onError: the work function catches them all
		/// and returns an empty list, so onSuccess still fires.
		/// </summary>
		public void GetDataAsync<Record> (Expression<Func<Record, bool>> predExpr, Action<List<Record>> onSuccess, Action<Exception> onError = null) where Record : RecordBase, new()
		{
			SQLiteAsync.AddTaskAndMainThreadCallback<List<Record>>(
				function: () => {
					try {
						// スレッドプールのスレッド上で実行。このスレッドで利用するDB接続はスレッド毎にキャッシュされる。
						using (var conn = SQLiteRepository.DirectOpenForRead(localCachePath (typeof(Record)))) {
							if (predExpr == null) {
								return conn.Table<Record> ().ToList ();
							} else {
								return conn.Table<Record> ().Where (predExpr).ToList ();
							}
						}
					} catch (SQLiteException err) {
						// CannotOpen (no file yet) is silent; other SQLite errors are only logged.
						if (err.Result != SQLite3.Result.CannotOpen) {
							UnityEngine.Debug.LogError (err.Message);
						}
						return new List<Record> ();
					}
				},
				// メインスレッドで実行
				callback: (ret) => {
					if (null != onSuccess) {
						onSuccess (ret);
					}
				},
				onError: (e) => {
					// Errorイベントを通知
					if (null != onError) {
						onError (e);
					}
				}
			);
		}

		/// <summary>
		/// ローカルデータベースにデータを登録する
		/// </summary>
		/// <typeparam name="Record">PK付きのデータタイプ</typeparam>
		/// <param name="obj">データベースのレコード</param>
		public void InsertDataOrReplace<Record>(object obj) where Record : RecordBase, new()
		{
			// The generic Record only picks the file; obj itself is written, so its runtime type
			// decides the mapped table.
			if (obj == null)
			{
				throw new NullReferenceException("オブジェクトがないよ。");
			}
			var storagePath = localCachePath (typeof(Record));
			// The file and table must exist before the write connection is opened, so the check
			// comes first.
			CheckStoragePath<Record> (storagePath);
			using (var conn = SQLiteRepository.DirectOpenForWrite(storagePath))
			{
				conn.RunInTransaction(() => {
					// A row with the same primary key is replaced instead of duplicated.
					conn.InsertOrReplace(obj);
				});
			}
		}

		/// <summary>
		/// ローカルデータベースにリストデータを登録する
		/// </summary>
		/// <typeparam name="Record">PK付きのデータタイプ</typeparam>
		/// <param name="objs">データベースのレコードリスト</param>
		public void InsertDataAll<Record>(List<Record> objs) where Record : RecordBase, new()
		{
			if (objs == null)
			{
				throw new NullReferenceException("オブジェクトがないよ。");
			}
			var storagePath = localCachePath (typeof(Record));
			CheckStoragePath<Record> (storagePath);
			using (var conn = SQLiteRepository.DirectOpenForWrite(storagePath))
			{
				conn.RunInTransaction(() => {
					// InsertAll does plain inserts, so a duplicate key fails and the transaction
					// rolls back the whole list.
					conn.InsertAll(objs);
				});
			}
		}

		/// <summary>
		/// Acts only when the file is absent; an existing file is left as it is. Creation errors
		/// are logged, not thrown, so the following write is what fails.
		/// </summary>
		private void CheckStoragePath<Record>(string storagePath) {
			if (!System.IO.File.Exists (storagePath)) {
				SQLiteRepository.Create(
					storagePath,
					StorageUsage.ForWrite,
					storage => {
						using (var conn = storage.SQLiteOpenForWrite())
						{
							conn.CreateTable<Record>();
						}
					},
					e => {
						UnityEngine.Debug.LogException(e);
					}
				);
			}
		}

		/// <summary>
		/// 指定したテーブルの指定したPKのデータを削除する
		/// </summary>
		/// <typeparam name="Record">削除したいレコードタイプ</typeparam>
		/// <param name="pk">削除したいテーブルに指定するPK</param>
		public void Delete<Record>(object pk) where Record : RecordBase
		{
			if (pk == null) {
				throw new Exception ("PKを設定してね。");
			}
			// Dispatches to the single-key ExecuteDelete overload because pk is typed object.
			this.ExecuteDelete<Record> (pk);
		}

		public void DeleteList<Record>(object[] pkArray) where Record : RecordBase
		{
			Debug.LogWarning ("Pk : " + pkArray.Length);
			if (pkArray == null) {
				throw new Exception ("pkリストを設定してね。");
			}
			// All keys are deleted inside one transaction in ExecuteDelete.
			this.ExecuteDelete<Record> (pkArray);
		}

		public void DeleteAll<Record>() where Record : RecordBase
		{
			try {
				// The cast selects the array overload, where a null array means delete every row;
				// a SQLite error such as a missing table is ignored.
				this.ExecuteDelete<Record> ((object[])null);
			} catch (SQLiteException) {
				// テーブルが存在しなければ何もしない
			}
		}

		/// <summary>
		/// SQLのDBファイルを全て削除する
		/// </summary>
		public void DeleteAllLocalDBFile() {
		}

		/// <summary>
		/// When the file is absent this only warns, naming the table by replacing "Record" with
		/// "Table", so FooRecord is reported as FooTable.
		/// </summary>
		private void ExecuteDelete<Record>(object pk) where Record : RecordBase
		{
			var storagePath = localCachePath (typeof(Record));
			if (!System.IO.File.Exists (storagePath)) {
				Debug.LogWarning (string.Format("{0}はローカルに存在しないため、Delete処理は実行されませんでした。", typeof(Record).Name.Replace("Record", "Table")));
				return;
			}
			using (var conn = SQLiteRepository.DirectOpenForWrite(storagePath))
			{
				conn.RunInTransaction(() => {
					if (pk == null) {
						conn.DeleteAll<Record> ();
					} else {
						conn.Delete<Record> (pk);
					}
				});
			}
		}

		/// <summary>
		/// Deleting key by key within one transaction means a failure on any key rolls back the
		/// keys removed before it.
		/// </summary>
		private void ExecuteDelete<Record>(object[] pkArray) where Record : RecordBase
		{
			var storagePath = localCachePath (typeof(Record));
			if (!System.IO.File.Exists (storagePath)) {
				Debug.LogWarning (string.Format("{0}はローカルに存在しないため、Delete処理は実行されませんでした。", typeof(Record).Name.Replace("Record", "Table")));
				return;
			}
			using (var conn = SQLiteRepository.DirectOpenForWrite(storagePath))
			{
				conn.RunInTransaction(() => {
					if (pkArray == null) {
						conn.DeleteAll<Record> ();
					} else {
						pkArray.ToList().ForEach(pk => {
							conn.Delete<Record> (pk);
						});
					}
				});
			}
		}

		/// <summary>
		/// 指定したテーブルで指定した条件のデータを削除する
		/// </summary>
		/// <typeparam name="Record">削除したいレコードタイプ</typeparam>
		/// <param name="prop1">削除するカラムの条件(1件)</param>
		/// <param name="prop2">(2件)</param>
		public void Delete<Record>(Expression<Func<object>> prop1, Expression<Func<object>> prop2
									) where Record : RecordBase
		{
			// The two conditions are joined with AND.
			List<Expression<Func<object>>> exprList = new List<Expression<Func<object>>>{
				prop1
				, prop2
			};

			this.ExecuteDelete<Record>(exprList);
		}

		/// <summary>
		/// 指定したテーブルで指定した条件のデータを削除する
		/// </summary>
		/// <typeparam name="Record">削除したいレコードタイプ</typeparam>
		/// <param name="prop1">削除するカラムの条件(1件)</param>
		/// <param name="prop2">(2件)</param>
		/// <param name="prop3">(3件)</param>
		public void Delete<Record>(Expression<Func<object>> prop1, Expression<Func<object>> prop2, Expression<Func<object>> prop3
								) where Record : RecordBase
		{
			List<Expression<Func<object>>> exprList = new List<Expression<Func<object>>>{
				prop1
				, prop2
				, prop3
			};

			this.ExecuteDelete<Record>(exprList);
		}

		/// <summary>
		/// Record must carry a Table attribute, as its Name is the table deleted from. This path
		/// neither checks that the file exists nor opens a transaction.
		/// </summary>
		private void ExecuteDelete<Record>(List<Expression<Func<object>>> expressions) where Record : RecordBase
		{
			var tableAttrs = Attribute.GetCustomAttribute (typeof(Record), typeof(TableAttribute)) as TableAttribute;
			var tableName = tableAttrs.Name;

			var sql = string.Format("delete from \"{0}\" where ", tableName);

			string preds = null;
			List<object> args = new List<object>();
			// Example: () => rec.UserId (5) and () => rec.Kind ("A") give delete from "T" where
			// "UserId" = ? and "Kind" = ? with arguments 5 and "A".
			expressions.ToList().ForEach(expr => {
				Dictionary<string, object> colInfo = GetColumnInfo(expr);

				if (!string.IsNullOrEmpty(preds))
					preds += " and ";
				preds += string.Format("\"{0}\" = ?", colInfo["colName"]);
				args.Add (colInfo["val"]);
			});
			// An empty condition list throws, so a call with no conditions can never become an
			// unfiltered delete.
			if (string.IsNullOrEmpty (preds)) {
				throw new Exception ("条件が設定されていないため削除できませんでした。");
			}

			sql += preds;
			using (var conn = SQLiteRepository.DirectOpenForWrite(localCachePath (typeof(Record))))
			{
				var command = conn.CreateCommand(sql, args.ToArray());
				Debug.LogWarning (command);
				// ExecuteQuery runs the delete statement; its returned list is not used.
				command.ExecuteQuery<Record> ();
			}
		}

		/// <summary>
		/// カラム情報(カラム名と値)を取得する
		/// </summary>
		/// <returns>The column info.</returns>
		/// <param name="expr">Expr.</param>
		private Dictionary<string, object> GetColumnInfo(Expression<Func<object>> expr)
		{
			// A value-typed member such as () => rec.Id is wrapped in a Convert to object, so the
			// conversion is stripped to reach the member.
			var unaryEx = expr.Body as UnaryExpression;

			// The body must be a member access or this cast throws; the member name is taken as
			// the column name.
			var memberEx = (MemberExpression)(unaryEx != null ? unaryEx.Operand : expr.Body);
			var colName = memberEx.Member.Name;

			// Compiling only the member access evaluates its current value, which becomes the
			// bound parameter.
			var value   = Expression.Lambda(memberEx)
				.Compile()
				.DynamicInvoke();

			Dictionary<string, object> colInfo = new Dictionary<string, object>{
				{ "colName", colName },
				{ "val", value }
			};
			return colInfo;
		}

		/// <summary>
		/// ローカルデータベースにデータを登録する
		/// </summary>
		/// <param name="obj">保存したいデータ</param>
		/// <param name="_pass">初回引数用</param>
		public void RegistrationDataAtLocalDB(object obj, bool _pass = false) {
			// Walks an object graph and stores each RecordBase value it reaches; null input or a
			// branch with nothing storable writes nothing.
			if (obj == null)
				return;
			// A RecordBase object, or any object when _pass is true, is stored in the table of its
			// own type.
			if (typeof(RecordBase).IsAssignableFrom (obj.GetType()) || _pass) {
				//取得したデータのクラスがベースクラスを継承しているのか。もしくは直接当クラスで呼んでる場合(_passがtrueの場合)
				ExecuteRegistDataAtLocalDB (obj, obj.GetType ());
			} else {
				//取得したデータが配列か。
				if (obj.GetType ().IsArray) {
					// An array whose element type derives from RecordBase is written in one go
					// into that element type's table; other arrays are walked element by element.
					var type = obj.GetType ().GetElementType ();
					//要素がクラスを継承しているか
					if (CheckField (type)) {
						ExecuteRegistDataAtLocalDB (obj, type);
					} else {
						((System.Collections.IEnumerable)obj).Cast<object> ().ToList ().ForEach (element => {
							//子の値をそれぞれ チェックを通して 登録する
							RegistrationDataAtLocalDB (element);
						});
					}
				} else {
					//取得したデータの子フィールドを取得
					var fields = obj.GetType ().GetFields ();
					// Other objects are searched through their public fields only.
					foreach (var field in fields) {
						//子フィールドの値
						var value = field.GetValue (obj);
						// Null, primitive, string and DateTime values are skipped because they
						// cannot hold records.
						if (value == null
							|| value.GetType ().IsPrimitive 
							|| value.GetType () == typeof(string)
							|| value.GetType () == typeof(DateTime))
							continue;
						//子の値をそれぞれ チェックを通して 登録する
						RegistrationDataAtLocalDB (value);
					}
				}
			}
		}

		/// <summary>
		/// RecordBaseを継承しているか
		/// </summary>
		/// <returns><c>true</c>, if field was checked, <c>false</c> otherwise.</returns>
		/// <param name="target">Target.</param>
		public bool CheckField(Type target) {
			if (target == null) {
				throw new ArgumentNullException("target", "The assignment target cannot be null.");
			}

			// Walks up the base chain and is true only when RecordBase appears as a base, so
			// RecordBase itself gives false. Example: Foo : Bar : RecordBase finds RecordBase at
			// Bar's base.
			for (var ta = target; ta.BaseType != null && !string.IsNullOrEmpty(ta.BaseType.FullName); ta = ta.BaseType) {
				if (ta.BaseType.Equals (typeof(RecordBase))) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// ローカルDBにデータを登録する
		/// </summary>
		/// <param name="obj">保存したいデータ</param>
		/// <param name="t">保存したいデータの型</param>
		private void ExecuteRegistDataAtLocalDB(object obj, Type t) {
			// Any exception in here is logged only, so a caller never learns that the write
			// failed.
			try {
				var data_path = localCachePath (t);
				if (!System.IO.File.Exists (data_path)) {
					SQLiteRepository.Create(
						data_path,
						StorageUsage.ForWrite,
						storage => {
							using (var conn = storage.SQLiteOpenForWrite())
							{
								// CreateTable runs on an existing file too, so a file lacking this
								// type's table gets it before the insert.
								conn.CreateTable(t, CreateFlags.None);
							}
						},
						null
					);
				} else {
					using (var conn = SQLiteRepository.DirectOpenForWrite(data_path))
					{
						conn.CreateTable(t, CreateFlags.None);
					}
				}
				using (var conn = SQLiteRepository.DirectOpenForWrite(data_path))
				{
					conn.RunInTransaction(() => {
						// Arrays are treated as object[], each element inserted or replaced in the
						// same transaction.
						if (obj.GetType().IsArray) {
							((object[])obj).ToList().ForEach(o => {
								conn.InsertOrReplace(o);
							});
						} else {
							conn.InsertOrReplace(obj);
						}
					});
				}
			} catch (Exception e) {
				UnityEngine.Debug.LogError (e.Message);
			}
		}

		/// <summary>
		/// 指定テーブルのデータ数を取得
		/// </summary>
		/// <typeparam name="Record">FindRecord.</typeparam>
		/// <param name="predExpr">Pred expr.</param>
		public long GetCountSync<Record> (Expression<Func<Record, bool>> predExpr) where Record : RecordBase, new()
		{
			// Unlike the other reads, a file that cannot be opened is not absorbed here and the
			// SQLite error reaches the caller. A null predicate counts all rows.
			using (var conn = SQLiteRepository.DirectOpenForRead(localCachePath (typeof(Record)))) {
				if (predExpr == null) {
					return conn.Table<Record> ().LongCount ();
				} else {
					return conn.Table<Record> ().Where (predExpr).LongCount ();
				}
			}
		}

		/// <summary>
		/// SQLクエリを使ってローカルDB操作を行う
		/// </summary>
		public void Execute<Record>(string query, params object[] args) where Record : RecordBase, new()
		{
			// Record only selects the file; the query runs as given, with args bound to its ?
			// placeholders.
			using (var conn = SQLiteRepository.DirectOpenForWrite(localCachePath (typeof(Record))))
			{
				conn.Execute(query, args);
			}
		}

		/// <summary>
		/// オブジェクトの登録クラスからUpdateする
		/// </summary>
		/// <returns>The update.</returns>
		/// <param name="obj">追加データ（UpdateするObjectはゲームで使用する物を利用してください</param>
		public int DataUpdate<Record>(object obj) where Record : RecordBase, new()
		{
			int result = 0;
			try {
				using (var conn = SQLiteRepository.DirectOpenForWrite(localCachePath (typeof(Record))))
				{
					// Update matches the row by obj's primary key and returns the number of rows
					// changed.
					result = conn.Update(obj);
				}
			} catch (SQLiteException err) {
				// Failures leave result at 0, the same value as when no row matched; only
				// non-CannotOpen errors are logged.
				if (err.Result != SQLite3.Result.CannotOpen) {
					UnityEngine.Debug.LogError (err.Message);
				}
			}
			return result;
		}

	}

}
