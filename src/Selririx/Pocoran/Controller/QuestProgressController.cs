/*
 * Shows a popup with a quest's name and progress, plays its Animator clip once, and hides it when
 * the clip ends. Show moves the popup under a Canvas found in the scene, builds the text and loads
 * the icon. Update watches the clip's normalized time, then either shows the next queued quest or
 * calls Hide, which moves the popup back under the parent given to Init. Hide only raises callEnd,
 * and the next Update runs the end callback. Create or Init must run before any Show, because Init
 * stores the return parent and builds the icon.
 */
using UnityEngine;
using UnityEngine.UI;
using Selririx.Framework;
using Selririx.Pocoran.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using Selririx.Pocoran.Controllers.Common;
using System.Text;
using Selririx.Pocoran.Manager;

namespace Selririx.Pocoran.Controller
{
    /// <summary>
    /// ゲーム中のクエスト進捗演出Controller
    /// </summary>
    public class QuestProgressController : MonoBehaviour
    {
        /// <summary> 親RootObject(表示非表示に使用) </summary>
        public GameObject rootObject;
        /// <summary> テキスト表示Component </summary>
        public Text textMessage;
        /// <summary> 進捗表示に追加するアイコン </summary>
        public GameObject iconPrefab;
        /// <summary> 非表示時に戻す親 </summary>
        private Transform rootParent;
        /// <summary> 表示に合わせてTransformを合わせるための参照対象(Canvasを自分で探さない場合に設定する) </summary>
        private Transform syncTransform;
        /// <summary> 表示させるCanvas(QuestSceneUICanvas) </summary>
        private Canvas currentCanvas;
        /// <summary> アニメ再生制御用Component </summary>
        private Animator animCurrent;
        /// <summary> アイコンの生成結果 </summary>
        private UIImageItem iconImage;
        /// <summary> アイコンの読み込み情報。読み込み時とアイコンの同一性チェックに使用 </summary>
        private string iconImagePath;
        /// <summary> 終了時の呼び出し先 </summary>
        private System.Action endCallback;
        /// <summary> 呼び出しを行うためのフラグ </summary>
        private bool callEnd;
        /// <summary> 表示中のフラグ。同時に複数を表示しないために使用 </summary>
        private bool showFlag;

        /// <summary> デフォルトの定位置 </summary>
        public Vector3 posDefault = new Vector3( 0f, 300f, 0f );
        /// <summary> ゲージに表示する割合の記号。デフォルトは「" / "」です。 </summary>
        public string strSlash = " / ";
        /// <summary> 達成表示の文言。デフォルトは「"達成！"」です。 </summary>
        public string strComplete = "達成！";
        /// <summary> 表示から微調整したアイコンの位置。デフォルトは「new Vector3( -312f, 72f, 0f )」です。 </summary>
        public Vector3 posIcon = new Vector3( -312f, 72f, 0f );
        /// <summary> 表示テキストのビルダー。 </summary>
        private StringBuilder msgBuilder = new StringBuilder( 128 );

        /// <summary> 未表示のクエストを一時的に確保しておくQueue </summary>
        private Queue<InProgressQuestModel> questQueue = new Queue<InProgressQuestModel>();

        /// <summary>
        /// 初回呼び出し
        /// </summary>
        void Awake()
        {

        }

        /// <summary>
        /// 初回Update前の呼び出し
        /// </summary>
        void Start()
        {
        }

        /// <summary>
        /// 1フレーム単位の呼び出し
        /// </summary>
        void Update()
        {
            // Hide set callEnd because a callback was pending, so the callback runs one frame
            // after the popup was hidden.
            if( callEnd ) {
				if( endCallback != null ) {
					endCallback();
					// The callback may call Show, which sets a new endCallback and clears callEnd.
					// Checking callEnd again keeps that new callback instead of wiping it.
					if (callEnd)
                     { 
						endCallback = null;
                     }
				}
				callEnd = false;

            } else if( rootObject.activeSelf && animCurrent != null ) {
                AnimatorStateInfo info = animCurrent.GetCurrentAnimatorStateInfo( 0 );
                // A normalizedTime of 1 or more means the single play of the clip started in Show
                // has reached its end.
                if( info.normalizedTime >= 1f ) {
                    // The callback is captured first because ShowQueue calls Show with a null
                    // callback, which overwrites endCallback.
                    System.Action func = endCallback;
                    // When nothing more is queued, Hide(false) keeps the icon and its cached path,
                    // and raises callEnd if a callback is set.
                    if( !ShowQueue() ) {
                        Hide( false );
                    } else if( func != null ) {
                        func();
                    }
                }
            }
        }

        /// <summary>
        /// 物理処理前の呼び出し
        /// </summary>
        void FixedUpdate()
        {
        }

        /// <summary>
        /// 毎フレーム最後の呼び出し
        /// </summary>
        void LateUpdate()
        {
			// 親の位置を維持したい場合に使用する
            if( rootObject.activeSelf && syncTransform ) {
                // Copied every frame while visible, so the popup follows a moving target set
                // through SetSynchroTransform.
                rootObject.transform.position = syncTransform.position;
            }
        }

        /// <summary>
        /// ゲーム中のクエスト進捗演出Controllerのインスタンスを生成
        /// </summary>
        /// <param name="parent"> デフォルトの親にするCanvas等 (メインのCommonHeaderの親) </param>
        public static QuestProgressController Create( Transform parent )
        {
            // Loads the prefab from Resources, clones it and runs Init, so a caller gets an
            // instance that is hidden and ready for Show.
            QuestProgressController controller = QuestProgressController.Instantiate( Resources.Load<QuestProgressController>( "Prefabs/Common/QuestProgress" ) );
            controller.Init( parent );
            return controller;
        }

        /// <summary>
        /// インスタンスの初期化を行います。
        /// </summary>
        /// <param name="parent"> デフォルトの親にするCanvas等 (メインのCommonHeaderの親) </param>
        public void Init( Transform parent )
        {
            rootParent = parent;
            // The parent given here is the place Hide returns the popup to after each display.
            transform.SetParent( parent, false );

            // The icon is built once per instance and reused for every Show.
            GameObject obj = Instantiate( iconPrefab );
            iconImage = obj.GetComponent<UIImageItem>();
            if( iconImage != null ) {
                Animator anim = rootObject.GetComponentInChildren<Animator>();
                // Putting the icon under the Animator's object makes it move with the animation,
                // offset by posIcon.
                iconImage.transform.SetParent( anim.transform, false );
                iconImage.transform.localPosition = posIcon;
            }
            // The popup stays hidden until a Show finds a Canvas.
            rootObject.SetActive( false );
        }

        /// <summary>
        /// 進捗表示の位置を同期する対象を設定します。
        /// </summary>
        /// <param name="sync"></param>
        public void SetSynchroTransform( Transform sync )
        {
            syncTransform = sync;
        }

        /// <summary>
        /// Queueに格納されている情報を表示する
        /// </summary>
        /// <returns></returns>
        private bool ShowQueue()
        {
            // Returns true only when a queued quest was actually shown, and Update relies on that
            // to decide between Hide and the saved callback.
            if( questQueue.Count > 0 ) {
                // クエスト画面に移っていたなら処理を無くす
                QuestScenePopupController controller = GameObject.FindObjectOfType<QuestScenePopupController>();
                // When the quest screen popup exists, or the preload display is up, every pending
                // entry is dropped and nothing is shown.
                if( controller != null || PreloadManagerRoot.Instance.IsDisp() ) {
                    questQueue.Clear();
                    return false;
                }
                // Queued entries are shown without a callback, so a callback can only come from a
                // direct Show call.
                Show( questQueue.Dequeue(), null );
                return true;
            }
            return false;
        }

        /// <summary>
        /// 進捗表示を行います。
        /// </summary>
        /// <param name="model"> 進行中のクエスト情報 </param>
        /// <param name="func"> 終了時の呼び出し先 </param>
        /// <param name="add_queue"> Queueに追加して順番に表示するかどうか </param>
        public void Show( InProgressQuestModel model, System.Action func = null, bool add_queue = false )
        {
            // With add_queue, the func argument is not used. The entry waits in the queue and is
            // shown right away only when nothing is showing now.
            if( add_queue ) {
                questQueue.Enqueue( model );
                if( showFlag == false ) {
                    ShowQueue();
                }
            } else {
                // The model's current and amount values are cast to int here.
                Show( model.name, ( int )model.current, ( int )model.amount, model.icon, func );
            }
        }

        /// <summary>
        /// 進捗表示を行います。
        /// </summary>
        /// <param name="title"> クエスト名 </param>
        /// <param name="current"> 現在の値 </param>
        /// <param name="amount"> 目標の値 </param>
        /// <param name="image_path"> アイコンの画像パス </param>
        /// <param name="func"> 終了時の呼び出し先 </param>
        public void Show( string title, int current, int amount, string image_path = null, System.Action func = null )
        {
            Show( title, current, amount, image_path, posDefault, func );
        }

        /// <summary>
        /// 進捗表示を行います。
        /// </summary>
        /// <param name="title"> クエスト名 </param>
        /// <param name="current"> 現在の値 </param>
        /// <param name="amount"> 目標の値 </param>
        /// <param name="image_path"> アイコンの画像パス </param>
        /// <param name="pos"> 表示位置 </param>
        /// <param name="func"> 終了時の呼び出し先 </param>
        public void Show( string title, int current, int amount, string image_path, Vector3 pos, System.Action func )
        {
            // When no matching Canvas is found, nothing changes: the popup stays hidden, showFlag
            // stays false, and the callback is not stored.
            if( SetupCanvas() ) {
                rootObject.transform.localPosition = pos;
                rootObject.SetActive( true );

                animCurrent = rootObject.GetComponentInChildren<Animator>();
                if( animCurrent != null ) {
                    // Restarts whatever clip is playing on layer 0 from time 0, so Update's end
                    // check measures this display and not the previous one.
                    animCurrent.Play( animCurrent.GetCurrentAnimatorClipInfo( 0 )[ 0 ].clip.name, 0, 0f );
                }

                // Setting Length to 0 reuses the builder's buffer for each display.
                msgBuilder.Length = 0;
                msgBuilder.Append( title );
                msgBuilder.Append( System.Environment.NewLine );
                // For example, 3 and 10 give "title", a line break, then "3 / 10". Any current
                // value equal to or above the target, such as 10 and 10, shows strComplete instead
                // of the numbers.
                if( current < amount ) {
                    msgBuilder.Append( current.ToString() );
                    msgBuilder.Append( strSlash );
                    msgBuilder.Append( amount.ToString() );
                } else {
                    msgBuilder.Append( strComplete );
                }
                textMessage.text = msgBuilder.ToString();

                // アイコン表示対応
                if( image_path == null ) {
                    iconImage.gameObject.SetActive( false );
                } else if( iconImagePath == null || iconImagePath != image_path ) {
                    iconImage.gameObject.SetActive( true );
                    iconImage.LoadFromAssetBundle( image_path, false, null );
                    iconImagePath = image_path;
                }

                // 終了時の呼び出し先対応
                endCallback = func;
                callEnd = false;
                // Show calls made with add_queue while this flag is true only queue their entry
                // and wait for Update.
                showFlag = true;
            }
        }

        /// <summary>
        /// 表示に使用するCanvasの存在可否を計算する。
        /// </summary>
        /// <returns> Canvasをこの進捗情報の親にしたかどうか </returns>
        private bool SetupCanvas()
        {
            // QuestSceneUICanvas の取得
            currentCanvas = null;
            // With a sync target, the first world-space Canvas is taken. Without one, only a
            // Canvas on the "UI" layer whose parent is named "UICanvas" qualifies.
            Canvas[] canvases = GameObject.FindObjectsOfType<Canvas>();
            foreach( Canvas cv in canvases ) {
                if ( syncTransform != null ) {
                    if( cv.renderMode == RenderMode.WorldSpace ) {
                        currentCanvas = cv;
                        break;
                    }
                    continue;
                }
                
				if( cv.gameObject.layer == LayerMask.NameToLayer( "UI" ) && cv.transform.parent != null && cv.transform.parent.name == "UICanvas" ) {
                    currentCanvas = cv;
                    break;
                }
            }

            if( currentCanvas != null ) {
                // The popup goes under the Canvas's first child when it has one, otherwise under
                // the Canvas itself.
                Transform root = currentCanvas.transform.childCount > 0 ? currentCanvas.transform.GetChild( 0 ) : currentCanvas.transform;
                transform.SetParent( root, false );
                return true;
            }
            return false;
        }

        /// <summary>
        /// 表示の終了処理 + アイコンを無効にするかを判定
        /// </summary>
        /// <param name="clear_icon"> アイコンを無効にするかどうか。デフォルトはtrueです。 </param>
        public void Hide( bool clear_icon = true )
        {
            // 表示制御を行うのではなく親を差し替えたのは
            // 同時に複数のQuestProgressControllerを起動させたときの
            // 重なり防止のためです。
            if( currentCanvas != null ) {
                // Only done when Show had found a Canvas. This also clears the sync target, so a
                // later Show uses screen Canvas rules unless SetSynchroTransform is called again.
                transform.SetParent( rootParent, false );
                rootObject.SetActive( false );
                syncTransform = null;
                currentCanvas = null;
            }
            // With clear_icon false, the icon and its path stay, so the next Show with the same
            // path skips loading.
            if( clear_icon ) {
                iconImage.ReleaseImages();
                iconImagePath = null;
            }
            animCurrent = null;
            // 終了時の呼び出し先対応
            if( endCallback != null ) {
                // The callback is not run here. Update runs it on the next frame through callEnd.
                callEnd = true;
            }
            showFlag = false;
        }

    }
}
