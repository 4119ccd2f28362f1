/*
 * Plays a loop of NPC animations, showing one NPC at a time in npcs order and wrapping back to the
 * first. In URL mode, one shared Spine object is moved under each NPC in turn, and that NPC's
 * downloaded image is set as its texture; otherwise each NPC's own SkeletonAnimation plays. The
 * completion callback hides the NPC and starts the next one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class VoteNPCGroupController : Selririx.Framework.CustomMonoBehaviour
	{
		[SerializeField]
		private string sortingLayerName = "contents_high";

		[SerializeField]
		VoteNPCController[] npcs;

		[SerializeField]
		private TextAsset defaultAtlasText;
		[SerializeField]
		private TextAsset defaultJsonText;
		[SerializeField]
		private Texture2D defaultTexture;

		[SerializeField]
		private Vector3 scale;

		[SerializeField]
		private int sortingOrder;

		/// <summary>
		/// The shared Spine object for URL mode, created once in Start and moved between NPCs.
		/// </summary>
		SkeletonAnimation defaultManekin = null;

		[SerializeField]
		bool isChangeNPCByUrl;

		void Start()
		{
			if (isChangeNPCByUrl) {
				//	スキン作成
				if (defaultManekin == null)
				{
					defaultManekin = ManekinSpineCreater.CreateSpineObject(defaultAtlasText, defaultJsonText, defaultTexture);
					var meshRenderer = defaultManekin.gameObject.GetComponent<MeshRenderer>();
					meshRenderer.sortingOrder = sortingOrder;
					meshRenderer.sortingLayerName = sortingLayerName;
					defaultManekin.transform.localScale = scale;
				}

				ChangeNPCByUrl(0);
			} else {
				ChangeNPCByPrefab(0);
			}

		}

        void ChangeNPCByUrl(int idx)
		{
			var npc = npcs[idx];
			// The next index is computed before the asynchronous load so that the completion
			// callback can continue the cycle; with three NPCs the order is 0, 1, 2, 0.
			idx = idx >= npcs.Length - 1 ? 0 : idx + 1;
			var texture = new UserAvatarTexture();
			texture.kind = "avatarCompressed" ;
			texture.url = npc.CompressImageUrl;
			texture.Load((byte[] bytes) => {
				//アクティブにすることでアニメーション再生される
				npc.gameObject.SetActive(true);
				//先ほど生成したspineオブジェクトの親に座る
				defaultManekin.transform.SetParent(npc.gameObject.transform, false);

				//テクスチャをbyteからTexture2Dに
				var t = (Texture2D)defaultManekin.skeletonDataAsset.atlasAssets[0].materials[0].mainTexture;
				// The downloaded bytes are loaded as raw RGBA32 data, so a texture in any other
				// format is replaced by a new 2048×2048 RGBA32 texture.
				if (t.format != TextureFormat.RGBA32){
					t = new Texture2D(2048, 2048, TextureFormat.RGBA32, false);
				}

				//参照repaceする
				t.name = "manekin_fashionShow";
				t.LoadRawTextureData(bytes);
				t.Apply();	//変更を確定するのに必要
				defaultManekin.skeletonDataAsset.atlasAssets[0].materials[0].mainTexture = t;

				//アニメーション

				var anim = string.Empty;
				// Weighted pick: r falls in 0–99 and is compared with the running total of per
				// values. With weights 30 and 70, r = 45 passes 30 and stops at 100, which chooses
				// the second animation.
				var r = UnityEngine.Random.Range(0, 100);
				var total = 0;
				foreach (var info in npc.infos) {
					total += info.per;
					if (r < total) {
						anim = info.anime;
						break;
					}
				}

				defaultManekin.SetAnimation(anim, true, () => {
					npc.gameObject.SetActive(false);
					ChangeNPCByUrl(idx);
				});

			}, (Exception error) => {
				// A failed download only logs, so the cycle stops here.
				Debug.Log(error.Message);
			});
		}

		void ChangeNPCByPrefab(int idx)
		{
			var npc = npcs[idx];
			idx = idx >= npcs.Length - 1 ? 0 : idx + 1;
            npc.gameObject.SetActive(true);

			//アニメーション
			var anim = string.Empty;

			var r = UnityEngine.Random.Range(0, 100);
			var total = 0;
			foreach (var info in npc.infos) {
				total += info.per;
				if (r < total) {
					anim = info.anime;
					break;
				}
			}

			npc.skeletonAnimation.SetAnimation(anim, true, () => {
				npc.gameObject.SetActive(false);
				ChangeNPCByPrefab(idx);
			});
		}

	}
}
