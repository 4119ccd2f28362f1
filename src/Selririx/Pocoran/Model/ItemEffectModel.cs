using System;
using UnityEngine;

namespace Selririx.Pocoran.Model
{
	/// <summary>
	/// 領地アイテムのエフェクト情報を表すモデル
	/// </summary>
	[Serializable]
	public class ItemEffectModel : ISerializationCallbackReceiver
	{
		/// <summary>
		/// 領地アイテムのアニメーションにどの種別のアニメーションを使用するかのタイプ
		/// </summary>
		public string animationType;

		/// <summary>
		/// 領地アイテムのエフェクトに Spine アニメーションを行うときの名称
		/// </summary>
		public string spineAnimationName1;

		/// <summary>
		/// 領地アイテムのエフェクトに Spine アニメーションを行うときの名称
		/// </summary>
		public string spineAnimationName2;

		/// <summary>
		/// 領地アイテムのエフェクトに Spine アニメーションをタップで行うときの名称
		/// </summary>
		public string spineAnimationNameTap;

		/// <summary>
		/// 領地アイテムのエフェクトに Unity アニメーションを行うときの名称
		/// </summary>
		public string unityAnimationName1;

		/// <summary>
		/// 領地アイテムのエフェクトに Unity アニメーションを行うときの名称
		/// </summary>
		public string unityAnimationName2;

		/// <summary>
		/// 領地アイテムのエフェクトに Unity アニメーションをタップで行うときの名称
		/// </summary>
		public string unityAnimationNameTap;
		
		/// <summary>
		/// 領地アイテムのエフェクトに Particle Png を表示する時の名称
		/// </summary>
		public string particleName1;
		
		/// <summary>
		/// 領地アイテムのエフェクトに Particle Png を表示する時の名称
		/// </summary>
		public string particleName2;
		
		/// <summary>
		/// 領地アイテムのエフェクトに Particle Png をタップで表示する時の名称
		/// </summary>
		public string particleNameTap;		

		#region ISerializationCallbackReceiver implementation

		/// <summary>
		/// Raises the after deserialize event.
		/// </summary>
		public void OnAfterDeserialize()
		{
			// True when any of the ten names is non-empty. An effect whose names are all null or
			// empty counts as a failed parse, and ItemModelTerritory drops such an effect to null.
			// A new name field must be added here too, or an effect that sets only that field is
			// discarded.
			HasValue = !string.IsNullOrEmpty( animationType ) || !string.IsNullOrEmpty( spineAnimationName1 ) || !string.IsNullOrEmpty( spineAnimationName2 ) || !string.IsNullOrEmpty( spineAnimationNameTap ) || !string.IsNullOrEmpty( unityAnimationName1 ) || !string.IsNullOrEmpty( unityAnimationName2 ) || !string.IsNullOrEmpty( unityAnimationNameTap ) || !string.IsNullOrEmpty( particleName1 ) || !string.IsNullOrEmpty( particleName2 ) || !string.IsNullOrEmpty( particleNameTap );
		}
		
		/// <summary>
		/// Raises the before serialize event.
		/// </summary>
		public void OnBeforeSerialize()
		{
		}
		#endregion

		/// <summary>
		/// (Save時に参照している)Tryパース成功したかどうか
		/// </summary>
		/// <value><c>true</c> if this instance has value; otherwise, <c>false</c>.</value>
		public bool HasValue {
			// Set only in OnAfterDeserialize, so an instance built in code reports false until it
			// has gone through deserialization.
			get;
			private set;
		}

		/// <summary>
		/// Animationのタイプ
		/// </summary>
		public string AnimationType {
			get {
				return animationType;
			}
		}

		/// <summary>
		/// Spineのアニメーション名
		/// </summary>
		public string SpineAnimationName1
		{
			get
			{
				return spineAnimationName1;
			}
		}
		
		/// <summary>
		/// Spineのアニメーション名
		/// </summary>
		public string SpineAnimationName2
		{
			get
			{
				return spineAnimationName2;
			}
		}
		
		/// <summary>
		/// タップした時のSpineのアニメーション名
		/// </summary>
		public string SpineAnimationNameTap
		{
			get
			{
				return spineAnimationNameTap;
			}
		}

		/// <summary>
		/// Unityのアニメーション名
		/// </summary>
		public string UnityAnimationName1
		{
			get
			{
				return unityAnimationName1;
			}
		}

		/// <summary>
		/// Unityのアニメーション名
		/// </summary>
		public string UnityAnimationName2
		{
			get
			{
				return unityAnimationName2;
			}
		}
		
		/// <summary>
		/// タップした時のUnityのアニメーション名
		/// </summary>
		public string UnityAnimationNameTap
		{
			get
			{
				return unityAnimationNameTap;
			}
		}
		
		
		/// <summary>
		/// Particle Pngの名前
		/// </summary>
		public string ParticleName1
		{
			get
			{
				return particleName1;
			}
		}
		
		/// <summary>
		/// Particle Pngの名前
		/// </summary>
		public string ParticleName2
		{
			get
			{
				return particleName2;
			}
		}
		
		/// <summary>
		/// タップした時のParticle Pngの名前
		/// </summary>
		public string ParticleNameTap
		{
			get
			{
				return particleNameTap;
			}
		}
	}
}
