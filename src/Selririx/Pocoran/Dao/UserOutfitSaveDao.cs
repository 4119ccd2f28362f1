/*
 * Saves the equipped items, plus an optional look image and album id, for one avatar. It posts a
 * WWWForm through ApiUtil.PostWWW rather than through Download. After the post succeeds, it waits
 * for term before onComplete. Errors from the post go to onError.
 */
using System;
using System.Collections;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Util;
using UniRx;
using UnityEngine;

namespace Selririx.Pocoran.Dao
{
	/// <summary>
	/// アバターの着ているアイテムと、着替えた見た目の画像を保存する
	/// </summary>
	public class UserOutfitSaveDao : DaoBase<BlankResponse>
	{
		protected override string ApiEndpointUrl
		{
			get { return "/api/users/@me/outfits/{0}"; }
		}

		protected override bool IsGetMethod { get { return false; } }

		public override bool ReqireAuthorization { get { return true; } }

		/// <param name="texture">着替えた見た目(PNGで送る)</param>
		/// <param name="outfitAlbumId">コーデアルバムから着替えた場合のアルバムID</param>
		public void Request(UserOutfit outfit, Action<Exception> onError, Action onComplete, Func<bool> term = null, Texture2D texture = null, long? outfitAlbumId = null)
		{
			var form = new WWWForm();
			// items holds the identified ids of the equipped items, and itemIds their item ids,
			// each joined with commas.
			form.AddField("items", string.Join(",", outfit.GetEquipedIdentifiedId().ConvertAll(a => a.ToString()).ToArray()));
			form.AddField("itemIds", string.Join(",", outfit.GetEquipedItemId().ConvertAll(a => a.ToString()).ToArray()));
			if (outfitAlbumId.HasValue)
			{
				form.AddField("outfitAlbumId", outfitAlbumId.Value.ToString());
			}
			if (texture != null)
			{
				// The texture is PNG-encoded here, so it must be readable for EncodeToPNG to
				// succeed.
				form.AddBinaryData("texture", texture.EncodeToPNG(), "avatar.png", "image/png");
			}
			// The avatar id fills the {0} of the endpoint. SelectMany starts the term wait only
			// after a successful post.
			ApiUtil.PostWWW(string.Format(GetUrl(), outfit.avatarId), ReqireAuthorization, form)
				.SelectMany(_ => Observable.FromCoroutine(() => WaitTerm(term)))
				.Subscribe(_ =>
				{
					if (onComplete != null)
					{
						onComplete();
					}
				}, error =>
				{
					if (onError != null)
					{
						onError(error);
					}
				});
		}

		/// <summary>
		/// With a null term, this ends at once, so onComplete follows the post directly.
		/// </summary>
		private static IEnumerator WaitTerm(Func<bool> term)
		{
			while (term != null && !term())
			{
				yield return null;
			}
		}
	}
}
