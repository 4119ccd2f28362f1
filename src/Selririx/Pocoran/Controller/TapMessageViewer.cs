/*
 * Shows one of a list of messages in a text balloon above this object, either on a tap or when
 * Open is called. A pointer click opens it unless choice is Manual. Open stores the close callback
 * and runs OpenViewer as a coroutine. OpenViewer waits one frame, plays the talk animation and
 * then loops the default one, closes any earlier balloon and creates a new balloon that closes
 * itself. The message index then advances, is randomized, or stays as set. The setters return this
 * so calls can be chained.
 */
using UnityEngine;
using System.Collections;
using Selririx.Pocoran.Managers.Outing;
using UniRx;

namespace Selririx.Pocoran.Controller
{
		public class TapMessageViewer : Selririx.Framework.CustomMonoBehaviour
		{
	public enum MessageChoice
	{
		Incremental,
		Random,
		Manual
	}

				[SerializeField] TextEasePair [] messages;
				[SerializeField] int messageIdx;
				[SerializeField] MessageChoice choice;
	[SerializeField] float openTime = .3f;
	[SerializeField] float closeTime = 3f;
				[SerializeField] Vector3 offset;
				[SerializeField] Color color = new Color(1,1,1,0.784f);
				[SerializeField] SkeletonAnimation skeleton;
				[SerializeField] string defaultAnime = "default";
				[SerializeField] string messageAnime = "talk";

		System.Action onClose;
				[SerializeField] CommonTextBalloon balloon;

				void Start(){
						this.GetOrAddComponent<UniRx.Triggers.ObservablePointerClickTrigger>(this.gameObject)
								.OnPointerClickAsObservable()
								.Where(ev=>choice!=MessageChoice.Manual)
								.SubscribeWithState(this, (ev, viewer)=>{
										viewer.Open ();
								});
	}

	public TapMessageViewer Open(System.Action onClose = null){
		OnClose (onClose).StartCoroutine (OpenViewer ());

		return this;
	}

		IEnumerator OpenViewer(){
			yield return null;

			if (skeleton != null) {
				skeleton.SetAnimationEx (messageAnime, false, ()=>{
					skeleton.SetAnimation (defaultAnime, true);
				});
			}

			Close ();
			balloon = PlayerBalloonManager.Instance.CreateTextBalloon ()
				.SetPosition (transform.position + offset)
				.DoScaleY (openTime)
				.SetBalloonColor (color)
				.SetAutoClose (closeTime)
				.OnClose (b => {
					if(onClose != null)
						onClose();
				});

		if (choice == MessageChoice.Incremental) {
						// The index is incremented before it is read, then wrapped by
						// Mathf.Repeat. With three messages, index 2 becomes 0, and a starting
						// index of 0 shows message 1 first.
						messageIdx = (int)Mathf.Repeat (++messageIdx, messages.Length);
		} else if (choice == MessageChoice.Random) {
						messageIdx = Random.Range (0, messages.Length);
				}
						
				balloon.ReadMessage (messages[messageIdx]);
		}

		/// <summary>
		/// Setting balloon to null stops a later Close or OpenViewer from closing the same balloon
		/// again.
		/// </summary>
		public void Close(){
			if (balloon != null) {
				balloon.Close ();
			}

			balloon = null;
		}

				public TapMessageViewer SetMessages(TextEasePair [] messages){
						this.messages = messages;
						return this;
				}

				public TapMessageViewer SetMessageIdx(int messageIdx){
						// Wraps the index using the length of the current messages, so SetMessages
						// must come first. With 4 messages, -1 becomes 3.
						this.messageIdx = (int)Mathf.Repeat (messageIdx, messages.Length);
						return this;
				}

				public TapMessageViewer SetChoice(MessageChoice choice){
						this.choice = choice;
						return this;
				}

		public TapMessageViewer OnClose(System.Action onClose){
			this.onClose = onClose;
			return this;
		}
		}
}
