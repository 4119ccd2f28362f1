/*
 * A debug panel kept as a single instance that lets a tester view and edit the public fields of
 * the shared static Data as text rows. CheckInstance creates it from a Resources prefab and runs
 * Init, which starts FieldLogan's log capture, loads Data from a JSON file in persistent storage
 * and builds one row per field through reflection. OpenView writes runtime info into Data, then
 * copies every field into its input box as text. CloseView parses each box back into its field and
 * saves the file, so the values persist across sessions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Quest {
	/// <summary>
	/// フィールドでデバッグを行うためのデバッガ
	/// </summary>
	public class FieldDebugger : MonoBehaviour
	{
		/// <summary>
		/// Set only by CheckInstance; Init marks it DontDestroyOnLoad, so it survives scene loads.
		/// </summary>
		private static FieldDebugger Instance;


		[SerializeField]
		private GameObject view; //ビュー


		[SerializeField]
		private Text subTitle; //サブタイトル


		[SerializeField]
		private GameObject fieldPrefab; //フィールドプレハブ


		[SerializeField]
		private Transform fieldParent; //フィールドの親


		/// <summary>
		/// Links each reflected field to its input box; OpenView and CloseView walk this map to
		/// copy values in opposite directions.
		/// </summary>
		private Dictionary<FieldInfo, InputField> fields = new Dictionary<FieldInfo, InputField>();


		public static FieldDebugData Data = new FieldDebugData();


		/// <summary>
		/// Built when the class is first used; JSON is stored under this name with UTF-8 encoding.
		/// </summary>
		private static readonly string SaveDataPath = Application.persistentDataPath + "/FieldDebugData.txt";
		private static readonly string TimeFormat = "yyyy-MM-dd HH:mm(ddd)";
		/// <summary>
		/// The ja-JP culture makes "ddd" in TimeFormat print the Japanese weekday abbreviation.
		/// </summary>
		private static readonly System.Globalization.CultureInfo TimeCulture = new System.Globalization.CultureInfo("ja-JP", false);


		/// <summary>
		/// Call this before using the panel; later calls reuse the existing instance, so Init runs
		/// once per instance.
		/// </summary>
		public static void CheckInstance() {

			if (Instance == null) {

				Instance = Instantiate(Resources.Load<FieldDebugger>(nameof(FieldDebugger)));

				Instance.Init();
			}
		}


		private void Init() {

			DontDestroyOnLoad(this);

			this.subTitle.text = "〜" + FieldWorker.SpecialName + "〜";

			FieldLogan.Init();

			// LoadData may replace Data, so the rows and later OpenView calls show the saved
			// values.
			LoadData();


			// One row per public field, in reflection order; the row object and its label both
			// take the field's name.
			foreach (var field in Data.GetType().GetFields()) {

				var fieldGo = Instantiate(this.fieldPrefab);

				fieldGo.name = field.Name;
				fieldGo.transform.SetParent(this.fieldParent);
				fieldGo.transform.localScale = Vector3.one;

				var text = fieldGo.GetComponentInChildren<Text>();
				var field_ = fieldGo.GetComponentInChildren<InputField>();

				text.text = field.Name;
				this.fields.Add(field, field_);
			}
		}


		private void LoadData() {

			if (File.Exists(SaveDataPath)) {

				var text = File.ReadAllText(SaveDataPath, Encoding.UTF8);
				// FromJson swaps in a new object for the static Data, so other code should read
				// Data again rather than keep the old reference.
				Data = JsonUtility.FromJson<FieldDebugData>(text);
			}
			else {

				// On first run, writes the current defaults so the file exists next time.
				SaveData();
			}
		}


		private void SaveData() {
			
			var json = JsonUtility.ToJson(Data);
			File.WriteAllText(SaveDataPath, json, Encoding.UTF8);
		}


		/// <summary>
		/// Removes the file and reopens the panel with default values; the file is written again on
		/// the next CloseView.
		/// </summary>
		public void ResetData() {

			Data = new FieldDebugData();
			File.Delete(SaveDataPath);

			OpenView();
		}
		

		public void OpenView() {
			
			// These runtime values overwrite whatever was loaded and are refreshed on every open.
			Data.Version = Application.version;
			Data.UserId = UserSettings.GetId();
			Data.NowTime = DateTimeManager.Instance.GetManagedTime().ToString(TimeFormat, TimeCulture);
			Data.UsedMemory = $"{ColomePluginUtil.GetUsedMemoryMB()}[MB]";
			
			// Outside a field scene, MasterClient keeps its previous value.
			if (ColomeUtil.IsFieldScene()) {

				var master = OutingPlayerManager.Instance.GetMasterClientPlayer();

				if(master == null) {

					Data.MasterClient = "MasterClient NotFound!!";
				}
				else {

					var userId = master.UserId;
					// The name is taken from the text shown on the player's world UI label.
					var name = master.worldUINameController.txtNormal.text;
					Data.MasterClient = $"{userId}:{name}";
				}
			}
			
			foreach (var pair in this.fields) {
				
				var field = pair.Key;
				var input = pair.Value;

				var type = field.FieldType;

				var value = field.GetValue(Data);

				// Nulls become empty text, and arrays become comma-joined text; for example, int[]
				// {1, 2, 3} becomes "1,2,3".
				input.text = ConvertString(type, value);
			}

			view.SetActive(true);
		}


		public void CloseView() {

			foreach (var pair in this.fields) {

				var field = pair.Key;
				var input = pair.Value;

				var type = field.FieldType;

				var text = input.text;

				// ParseValue returns null only for types it does not handle, so those fields keep
				// their current value. The Parse calls throw on malformed text, and that stops the
				// loop before SaveData.
				var value = ParseValue(type, text);

				if (value != null) {

					field.SetValue(Data, value);
				}
			}

			SaveData();

			view.SetActive(false);
		}


		public void OpenLogan() {

			var logan = Instantiate(Resources.Load<FieldLogan>(nameof(FieldLogan)));

			logan.OpenView();
		}


		/// <summary>
		/// Recurses into array elements with the element type and uses ToString for everything
		/// else.
		/// </summary>
		private static string ConvertString(Type type, object value) {

			if(value == null) {

				return string.Empty;
			}

			var converted = string.Empty;

			if (type.IsArray) {

				var array = (Array)value;
				var elementType = type.GetElementType();
				foreach (var t in array) {

					if(converted != string.Empty) {

						converted += ",";
					}
					converted += ConvertString(elementType, t);
				}
			}
			else {

				converted = value.ToString();
			}

			return converted;
		}


		/// <summary>
		/// Covers arrays, enums, string and the built-in numeric, bool and char types; any other
		/// type gives null.
		/// </summary>
		private static object ParseValue(Type type, string value) {

			if (type.IsArray) {

				return ParseArray(type.GetElementType(), value);
			}
			else if (type.IsEnum) {

				return ParseEnum(type, value);
			}
			else if (type == typeof(string)) {

				return value;
			}
			else if (type == typeof(bool)) {

				return bool.Parse(value);
			}
			else if (type == typeof(int)) {

				return int.Parse(value);
			}
			else if (type == typeof(float)) {

				return float.Parse(value);
			}
			else if (type == typeof(double)) {

				return double.Parse(value);
			}
			else if (type == typeof(byte)) {

				return byte.Parse(value);
			}
			else if (type == typeof(short)) {

				return short.Parse(value);
			}
			else if (type == typeof(long)) {

				return long.Parse(value);
			}
			else if (type == typeof(char)) {

				return char.Parse(value);
			}
			else if (type == typeof(uint)) {

				return uint.Parse(value);
			}
			else if (type == typeof(sbyte)) {

				return sbyte.Parse(value);
			}
			else if (type == typeof(ushort)) {

				return ushort.Parse(value);
			}
			else if (type == typeof(ulong)) {

				return ulong.Parse(value);
			}

			return null;
		}


		private static object ParseArray(Type type, string value) {
			

			// Null or empty text gives a zero-length array; otherwise each comma-separated piece
			// is parsed separately.
			var values = string.IsNullOrEmpty(value) ? new string[0] : value.Split(',');

			var result = Array.CreateInstance(type, values.Length);

			for (var i = 0; i < values.Length; i++) {

				var v = ParseValue(type, values[i]);
				// Elements of unhandled types keep the array's default value.
				if (v != null) {

					result.SetValue(v, i);
				}
			}

			return result;
		}


		private static object ParseEnum(Type type, string value) {
			

			// Empty text selects the enum's first declared name.
			if (string.IsNullOrEmpty(value)) {

				var values = Enum.GetNames(type);
				
				return Enum.Parse(type, values[0]);
			}

			return Enum.Parse(type, value);
		}
	}
}
