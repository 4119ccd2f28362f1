using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Model;
using UniRx;

namespace Selririx.Pocoran.Controller
{
	/// <summary>
	/// バナーの1セル分のボタンコントローラー
	/// </summary>
	public class BannerCellController : UICommonButton
	{

	
		/// <summary>
		/// 現在表示中の投稿情報
		/// </summary>
		public BannerModel info;
		
		/// <summary>
		/// バナーの画像
		/// </summary>
		public UIImageItem image;
		
		/// <summary>
		/// 全ての投稿情報
		/// </summary>
		public List<BannerModel> infos;
		
		/// <summary>
		/// 現在表示中の投稿情報がどこに保存されているか
		/// </summary>
		public int index;
		
		/// <summary>
		/// 現在の画像
		/// </summary>
		private Sprite sprite;
		
		
		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="infos"></param>
		/// <param name="index"></param>
		public void Init(List<BannerModel> infos,int index, bool isSyncLoadIfPossible = false){
			this.infos = infos;
			SetIndex(index, isSyncLoadIfPossible);
		}
		
		/// <summary>
		/// 見る情報を更新して更新
		/// </summary>
		/// <param name="index"></param>
		public void SetIndex(int index, bool isSyncLoadIfPossible = false){
			// A null list or an out-of-range index is ignored, and the previous index and info are
			// kept.
			if(infos != null && 0 <= index && index < infos.Count){
				this.index = index;
				info = infos [index];
				image.LoadFromAssetBundle(info.GetBundleId(), isSyncLoadIfPossible);
			}
		}
		
		/// <summary>
		/// 現在の情報で更新
		/// </summary>
		public void Refresh(){
			// This reloads the current index. It does nothing if infos was cleared or has shrunk
			// below index.
			SetIndex(index);
		}
		
		/// <summary>
		/// Polling every frame catches any sprite change, including images that finish loading
		/// later. Each new sprite is resized to its native size once.
		/// </summary>
		private void Update()
		{
			if (sprite != image.spriteImage.sprite)
			{
				image.spriteImage.SetNativeSize();
				sprite = image.spriteImage.sprite;
			}
		}
	}
	
}
