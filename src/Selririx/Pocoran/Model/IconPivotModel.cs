/*
 * Stores an icon pivot as two string fields that Unity serializes. Deserialization parses them
 * into the floats behind X and Y, and serialization writes those floats back as text.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// アイコンの表示中心を表すモデル
	/// 左上起点。左上は (0, 0), 右下は (1, 1))
	/// </summary>
	/// <remarks>
	/// 以下のアイコンはデフォだったらたぶん (0.5, 0.5) です。
	/// </remarks>
	[Serializable]
	public class IconPivotModel : ISerializationCallbackReceiver
	{
		#region ISerializationCallbackReceiver implementation

		public virtual void OnBeforeSerialize()
		{
			x = _x.ToString(CultureInfo.InvariantCulture);
			y = _y.ToString(CultureInfo.InvariantCulture);
		}

		float _x;
		float _y;

		/// <summary>
		/// HasValue becomes true if at least one coordinate parses. A failed parse leaves that
		/// coordinate at 0, so x="0.5" with an empty y gives X=0.5, Y=0 and HasValue true.
		/// </summary>
		public virtual void OnAfterDeserialize()
		{
			HasValue = false;
			
			if(float.TryParse(x, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _x))
				HasValue = true;
			if(float.TryParse(y, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _y))
				HasValue = true;
		}

		#endregion
		
		/// <summary>
		/// (Save時に参照している)Tryパース成功したかどうか
		/// </summary>
		/// <value><c>true</c> if this instance has value; otherwise, <c>false</c>.</value>
		public bool HasValue
		{
			get; private set;
		}
		
		/// <summary>
		/// Parsing and formatting use the invariant culture, so "0.5" reads the same on every
		/// device locale.
		/// </summary>
		[SerializeField]
		string x;
		[SerializeField]
		string y;
		
		public float X
		{
			get
			{
				return _x;
			}
		}
		public float Y
		{
			get
			{
				return _y;
			}
		}
	}
}
