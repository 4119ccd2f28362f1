/*
 * Shows one vote entry as a thumbnail loaded from the entry's URL, its title and a vote button;
 * OnDisable cancels any pending load and releases the texture, so a reused or hidden item starts
 * blank.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using System;

namespace Selririx.Pocoran.Controller
{
	public class VoteTargetListItemController : Selririx.Framework.CustomMonoBehaviour
	{
		[SerializeField]
		Text userName;
		[SerializeField]
		Text title;
		[SerializeField]
		RawImage thumbnail;
		
		[SerializeField]
		public VoteButtonController voteButton;

		IDisposable loadTextureDisposable = UniRx.Disposable.Empty;

		public void Initialize(Selririx.Pocoran.Model.VoteEntry voteEntory , Func<bool> onClickTerm)
		{
			// A null entry shows placeholder text and leaves the vote button uninitialised.
			if (voteEntory == null) {
				userName.text = "対象ユーザがいません";
				title.text = "";
				return;
			}
			loadTextureDisposable = ObservableWWW.GetWWW(voteEntory.url).Subscribe(www =>
				{
					thumbnail.texture = www.texture;
					thumbnail.enabled = true;
				}).AddTo(gameObject);
			userName.text = "";
			title.text = voteEntory.title;

			voteButton.Initialize(voteEntory , onClickTerm);
		}

		public void OnDisable() 
		{
			// Disposing stops a download still in flight so that it cannot set a texture after the
			// item is disabled.
			loadTextureDisposable.Dispose();

			if (thumbnail.texture != null) {
				Destroy(thumbnail.texture);
				thumbnail.texture = null;
			}
			thumbnail.enabled = false;
		}
			
	}
}
