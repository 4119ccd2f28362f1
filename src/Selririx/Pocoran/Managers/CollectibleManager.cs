/*
 * Plays reward-collection effects that carry exp, diamonds, candy, greeting balls and items from a
 * point in the game world to UI targets, then updates menu counters or effects and plays sound
 * effects. Public entry points choose a particle prefab and a target transform and hand off to one
 * of two private Play overloads. One moves grouped particles along a Bezier curve each frame; the
 * other tweens a single particle with DOTween. Both convert positions from the main camera to the
 * item-collect camera cached in Awake, so Awake must run before any entry point. Completion is
 * signalled through Action delegates that the entry points extend with +=.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniLinq;
using DG.Tweening;
using Selririx.Framework;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Manager;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Managers {
  public class CollectibleManager : SingletonMonoBehaviour<CollectibleManager> {

    /// <summary>
    /// Source camera for the world positions passed to the entry points; those positions are
    /// projected through it into screen or viewport space.
    /// </summary>
    private Camera mainCamera;
    /// <summary>
    /// Camera that renders the collect effects; the group Play sets its depth to 1.5 at the start
    /// and raises it to 3 just before the flight begins.
    /// </summary>
    private Camera itemCollectCamera;

    public RectTransform collectibleRect;                                             // 描画キャンバスのRectTransform

    public RectTransform expCollectTransform = null;                                  // Expの描画先Transform
    public RectTransform diamondCollectTransform = null;                              // Diamondの描画先Transform
    public RectTransform commodityCollectTransform = null;                            // Commodityの描画先Transform
    public RectTransform presentCollectTransform = null;                              // Presentボタンの描画先Transform
    public RectTransform candyCollectTransform = null;                                // Candyの描画先Transform

    public ParticleSystem commodityCollectPrefab = null;                              // Commodity粒子
    public ParticleSystem commodityAdventPrefab = null;                               // Commodity呼び出し粒子

    /// <summary>
    /// Seconds between bursts in the counted GetCandy overload: candy i is emitted at i times this
    /// value, e.g. the third candy (i = 2) at 0.2 s with the default.
    /// </summary>
    public float candyParticleInterval = 0.1f;
    public float collectDelayTime = 0.02f;                                            // お菓子呼び出し要素の消えるまでのディレイ(前の要素を消失させてから消す)(呼び出し粒子のライフ時間より小さく(マイナスで))
    public float candyCollectTime = 1.4f;                                             // お菓子収集にかかる時間(呼び出し粒子のライフ時間+お菓子回収時間はアイテム入手カメラの表示時間より小さく)

    public SoundManager candyCollectSound = null;                                     // キャンディ回収SE
    public SoundManager diamondCollectSound = null;                                   // ダイヤ回収SE
    public SoundManager expCollectSound = null;                                       // 経験値回収SE

    public SoundManager rareItemGetSound = null;                                      // レア度高い時のアイテムゲットSE
    public SoundManager itemGetSound = null;                                          // 通常アイテムゲットSE
    public SoundManager itemMenuInSound = null;                                       // アイテムメニュー出現SE

    public Canvas itemCollectCanvas = default(Canvas);                                // アイテム獲得画面のキャンバス

    public RectTransform itemCollectPanel = default(RectTransform);                   // アイテム獲得画面上のUI
    public CollectParticleGroup collectExpParticles = default(CollectParticleGroup);  // Exp獲得演出
    public CollectParticleGroup collectDiamondParticle = default(CollectParticleGroup);          // Diamond獲得演出
    public CollectParticleGroup collectCandyParticle = default(CollectParticleGroup);            // Candy獲得演出
    public CollectParticleGroup greetingBallParticle = default(CollectParticleGroup);            // あいさつボール獲得演出
    public CollectParticle rareItemGetParticlePrefab = default(CollectParticle);      // アイテム入手時レア度高い時のエフェクト
    ExtendAnimation commodityExtendAnimation = default(ExtendAnimation);              // アイテム獲得後の展開アニメ

    public ParticleSystem adventParticleSystemPrefab = default(ParticleSystem);       // 出現パーティクル
    public ParticleSystem kiraParticleSystemPrefab = default(ParticleSystem);         // キラパーティクル
    public Sprite[] candySprites = default(Sprite[]);                                 // お菓子のスプライト
    public float candyRotation = 0f;                                                  // 回転角
    public AnimationCurve curveX = default(AnimationCurve);                           // 軌道X
    public AnimationCurve curveY = default(AnimationCurve);                           // 軌道Y

    public Ease easeX = Ease.OutSine;                                                 // x座標のイージング
    public Ease easeY = Ease.InSine;                                                  // y座標のイージング
    public float overshoot = 2.5f;                                                    // イージングに与えるオーバーシュートの割合(0以上: OutBackのオーバーシュート, 0以下: InBackのオーバーシュート, 0: 軌道の通過/到達タイミングがずれない, null: 期待通りの挙動にならず)
    /// <summary>
    /// When true and both curves are set, the counted GetCandy eases its tweens with curveX and
    /// curveY instead of easeX, easeY and overshoot.
    /// </summary>
    public bool custom = false;

    /// <summary>
    /// 初期化処理
    /// </summary>
    void Awake() {
      // Both tagged objects must exist when Awake runs, because FindGameObjectWithTag returns null
      // when no object has the tag and the GetComponent call then throws.
      mainCamera = Camera.main;
      itemCollectCamera = GameObject.FindGameObjectWithTag("ItemCollectCamera").GetComponent<Camera>();
      commodityExtendAnimation = GameObject.FindGameObjectWithTag("CommodityExtendAnimation").GetComponent<ExtendAnimation>();

      base.Awake();
    }

    /// <summary>
    /// Expを取得
    /// </summary>
    public void GetExp(Vector3 adventPos, long expCount) {
      // Shared by every spawned group. The first group to reach the target sets it, and the wait
      // below then adds the whole expCount at once and plays a single sound. With a count of zero
      // no group is spawned and nothing sets the flag.
      var playEnd = false;

      // エフェクトを複数取得
      for (int i = 0; i < expCount; i++) {
        // One effect group per point, so an expCount of 3 launches three groups from the same
        // position.
        var exp = Instantiate(collectExpParticles);

        Play(exp, adventPos, expCollectTransform.position, () => {
          playEnd = true;
        });
      }

      CoroutineCommon.WaitForCondition(() => {
        return playEnd;
      }, () => {
        Menu.Instance.topMenu.AddExp(expCount);

        if (expCollectSound != null) {
          var se = Instantiate(expCollectSound);
          se.Play();
          se.DestroyOnFinish();
        }
      });
      return;

    }

    /// <summary>
    /// Diamondを取得
    /// </summary>
    public void GetDiamond(Vector3 adventPos, long diamondCount) {
      // Same pattern as GetExp: one group per diamond, the first arrival sets the flag, and the
      // full diamondCount is added once.
      var playEnd = false;

      // エフェクトを複数取得
      for (int i = 0; i < diamondCount; i++) {
        var exp = Instantiate(collectDiamondParticle);

        Play(exp, adventPos, diamondCollectTransform.position, () => {
          playEnd = true;
        });
      }

      CoroutineCommon.WaitForCondition(() => {
        return playEnd;
      }, () => {
        Menu.Instance.topMenu.AddDiamond(diamondCount);

        if (diamondCollectSound != null) {
          var se = Instantiate(diamondCollectSound);
          se.Play();
          se.DestroyOnFinish();
        }
      });
      return;

    }

    /// <summary>
    /// Candyを取得
    /// </summary>
    public void GetCandy(Vector3 adventPos, long candyCount) {
      // エフェクトの取得
      var candy = Instantiate(collectCandyParticle);

      // Unlike GetExp, a single effect is played whatever candyCount is, and the counter gets the
      // full amount when it lands.
      Play(candy, adventPos, candyCollectTransform.position, () => {
        Menu.Instance.topMenu.AddCandy(candyCount);

        if(candyCollectSound != null){
          var se = Instantiate(candyCollectSound);
          se.Play();
          se.DestroyOnFinish();
        }
      });
      return;
    }
    
	  /// <summary>
    /// Candyを数値で受け取る体験プレゼント獲得時感謝のあいさつを取得
    /// </summary>
    public void GetCandyPresent(Vector3 adventPos, long candyCount, Action onCompletedAction = null) {
		
      // エフェクトの取得
      onCompletedAction += () => {
        // プレゼントボタンにエフェクトを流す
		LeftMenu leftMenu = Controllers.Common.Menu.Instance.leftMenu;
		if(leftMenu != null) {
			leftMenu.AddPresentEffect(0);
		}
	    if(candyCollectSound != null){
	        var se = Instantiate(candyCollectSound);
	        se.Play();
	        se.DestroyOnFinish();
	    }
      };
	  var candy = Instantiate(collectCandyParticle);
      // The caller's onCompletedAction, if any, runs first because += appends; then the
      // present-button effect with id 0 and the candy sound follow. No candy count is added to the
      // top menu on this path.
      Play(candy, adventPos, presentCollectTransform.position, onCompletedAction);
      return;
    }

    /// <summary>
    /// GreetingBallを取得
    /// </summary>
    public void GetGreetingBall(Vector3 adventPos, long candyCount) {
      // エフェクトの取得
      var cageBall = Instantiate(greetingBallParticle);

      // Same as GetCandy but with the greeting-ball effect; the reward still goes to the candy
      // counter.
      Play(cageBall, adventPos, candyCollectTransform.position, () => {
        Menu.Instance.topMenu.AddCandy(candyCount);

        if(candyCollectSound != null){
          var se = Instantiate(candyCollectSound);
          se.Play();
          se.DestroyOnFinish();
        }
      });
      return;
    }
	
    /// <summary>
    /// アイテムを取得
    /// モデルとアイテムIDを渡す
    /// アイテムは同時に二つ以上生成すると破綻するので
    /// Viewなしで使う場合は引数チェンジ
    /// </summary>
    public void GetItem<T>(Vector3 adventPos, long itemId, long commodityCount, Action onCompletedAction = null, bool playGetSound = true) where T : ItemModel {
      // Appended after the caller's action, so on landing the caller's code runs first, then the
      // menu sound and the commodity expand animation.
      onCompletedAction += () => {
        if(itemMenuInSound != null){
          var se = Instantiate(itemMenuInSound);
          se.Play();
          se.DestroyOnFinish();
        }
        commodityExtendAnimation.Play();
      };

      this.GetItem<T>(adventPos, itemId, commodityCount, commodityCollectTransform, onCompletedAction, playGetSound);
    }

    public void GetItemToPresent<T>(Vector3 adventPos, long itemId, long commodityCount, Action onCompletedAction = null, bool playGetSound = true) where T : ItemModel {
      // Like GetItem, but the item lands on the present button, and itemId is passed to the left
      // menu's present effect instead of playing the expand animation.
      onCompletedAction += () => {
	      if(itemMenuInSound != null){
	        var se = Instantiate(itemMenuInSound);
	        se.Play();
	        se.DestroyOnFinish();
	      }
        
      // プレゼントボタンにエフェクトを流す
		LeftMenu leftMenu = Controllers.Common.Menu.Instance.leftMenu;
		if(leftMenu != null) {
			leftMenu.AddPresentEffect(itemId);
		}
      };

      this.GetItem<T>(adventPos, itemId, commodityCount, presentCollectTransform, onCompletedAction, playGetSound);
	}

    /// <summary>
    /// Creates both particle systems under collectibleRect, plays get sounds by rarity and
    /// registers tutorial completion. It then loads the item's sprite asynchronously and starts the
    /// tween Play once the sprite arrives. onCompletedAction runs when the item reaches
    /// collectTransform, or at once if the sprite comes back null.
    /// </summary>
    public void GetItem<T>(Vector3 adventPos, long itemId, long commodityCount, RectTransform collectTransform, Action onCompletedAction = null, bool playGetSound = true) where T : ItemModel {

      // 出現時に表示するエフェクト
      var commodityAdventParticle = Instantiate(commodityAdventPrefab);
      commodityAdventParticle.transform.SetParent(collectibleRect);
      // 回収時に表示するエフェクト
      var commodityCollectParticle = Instantiate(commodityCollectPrefab);
      commodityCollectParticle.transform.SetParent(collectibleRect);


      // アイテムモデルの取得
      T itemModel = ApplicationMonoBehaviour<ServerMasterManager>.Instance.GetItemModel <T>(itemId);

      // アイテムが所持可能アイテムならレア度を取得
      int rarity = 0;
      // Only ItemModelAvailable carries a rarity; other models keep 0 and play no get sound. Both
      // sounds need playGetSound: rarity 2 or more plays the rare sound and the normal one
      // together, while rarity 1 plays only the normal one.
      if (itemModel != null && itemModel is ItemModelAvailable) {
        ItemModelAvailable itemModelAvailable = itemModel as ItemModelAvailable;
        rarity = itemModelAvailable.rarity;
        if (rarity > 1 && rareItemGetSound != null) {
          if (playGetSound) {
            var se = Instantiate(rareItemGetSound);
            se.Play();
            se.DestroyOnFinish();
          }
        }
        if (itemGetSound != null) {
          if (playGetSound) {
            var se = Instantiate(itemGetSound);
            se.Play();
            se.DestroyOnFinish();
          }
        }
      }

      // チュートリアルがこのアイテムの入手待ちなら終了処理を登録
      var story = ApplicationMonoBehaviour<TutorialStoryManager>.Instance.CurrentStory;
      // When the running tutorial package ends on the key "get:" plus this id, an idle task is
      // queued that ends the package. The task counts as done once PackageEnd calls back and sets
      // isFinish.
      if (story != null && !story.IsComplete) {
        var packege = story.GetCurrentPackage();
        if (packege.IsEndKey("get:" + itemId)) {
          bool isFinish = false;
          IdleTaskManager.AddAction(() => {
            ApplicationMonoBehaviour<TutorialStoryManager>.Instance.PackageEnd(() => {
              isFinish = true;
            });
          }, () => {
            return isFinish;
          }, priority : IdleTaskManager.Priority.GetItem);
        }
      }

      // The sprite is found by the model's bundleId plus the "_disp_png" suffix; the advent and
      // collect renderers both show the same image.
      SingletonMonoBehaviour<SingleAssetBundleManager>.Instance.Load<Sprite>(itemModel.bundleId + "_disp_png", false).Subscribe(image => {
        var advent = commodityAdventParticle.GetComponent<SpriteRenderer>();
        var collect = commodityCollectParticle.GetComponent<SpriteRenderer>();
        advent.sprite = image;
        collect.sprite = image;
        // パーティクルはひとつひとつサイズを指定できないので、ここで一括で調整
        advent.transform.localScale *= 0.6f;
        collect.transform.localScale *= 0.6f;
        // A null image skips the animation entirely and only runs the completion action.
        if (image == null) {
          if (onCompletedAction != null) {
            onCompletedAction();
          }
        }else {
          // ScaleOut is on and startSize is multiplied by 5 in the tween Play; rarity decides
          // whether the rare effect is shown.
          Play(commodityAdventParticle, commodityCollectParticle, adventPos, collectTransform.position, () => {
            if (onCompletedAction != null) {
              onCompletedAction();
            }
          }, true, rarity, 5);
        }
      });
    }

    /// <summary>
    /// アイテムを獲得したらUIの値を加算する処理
    /// </summary>
    public bool GetStatusGain(Vector3 adventPos, StatusGain statusGain) {
      long candy = statusGain.candy;
      long diamond = statusGain.diamond;
      long exp = statusGain.exp;

      // True when at least one effect started, so a gain of all zeros returns false.
      var displayed = false;

      if (candy > 0) {
        GetCandy(adventPos, candy);
        displayed = true;
      }
      if (diamond > 0) {
        GetDiamond(adventPos, diamond);
        displayed = true;
      }
      if (exp > 0) {
        GetExp(adventPos, exp);
        displayed = true;
      }
      //回収したらスクリプト削除
      statusGain.Execute();
      return displayed;
    }
	
    /// <summary>
    /// あいさつしていない状態龍のプレイヤーがあいさつすることで各報酬を獲得したらUIの値を加算する処理
    /// </summary>
    public void GetStatusGain4GreetingBall(Vector3 adventPos, StatusGain statusGain) {
      // Same dispatch as GetStatusGain, but candy flies as a greeting ball and nothing is
      // returned.
      long candy = statusGain.candy;
      long diamond = statusGain.diamond;
      long exp = statusGain.exp;

      // Exp,Diamondはあいさつしていなくても反映
      if (candy > 0) {
        GetGreetingBall(adventPos, candy);
      }
      if (diamond > 0) {
        GetDiamond(adventPos, diamond);
      }
      if (exp > 0) {
        GetExp(adventPos, exp);
      }
      //回収したらスクリプト削除
      statusGain.Execute();
    }
	
    /// <summary>
    /// The loop appends each set's destroy step to completeAction. Because the lambdas read the
    /// captured variable, by the time it runs it holds every set's step. runCompleteAction is
    /// shared, so only the first set to land runs it, and that set then destroys the whole group.
    /// </summary>
    private void Play(CollectParticleGroup collectParticleSets, Vector3 adventPos, Vector3 collectPos, Action completeAction) {
      bool runCompleteAction = false;
      itemCollectCamera.depth = 1.5f;
      collectParticleSets.transform.SetParent(collectibleRect);
      // adventPos is projected through the main camera to screen space, then back into world space
      // on the item camera, so the effect appears over the same spot.
      collectParticleSets.transform.position = itemCollectCamera.ScreenToWorldPoint(mainCamera.WorldToScreenPoint(adventPos));
      foreach(CollectParticle collectParticleSet in collectParticleSets.collectParticles){
        var adventParticle = collectParticleSet.adventParticle;
        var collectParticle = collectParticleSet.collectParticle;
        //演出終了時は呼び出し要素(アイテム上で塊になっているパーティクルの山)を消す
        completeAction += () => {
          Destroy(collectParticleSet.gameObject);
        };
        // completed and firstExec are per set, so each set builds its own curve and finishes once.
        var completed = false;
        adventParticle.Play();

        float start = 0;
        var startLifetime = collectParticle.startLifetime;
        var t = Time.deltaTime;
        var firstExec = true;
        var lifeTimeDelta = 0.01f;
        Bezier bezier = null;
        // Per-frame loop disposed with the set's GameObject through AddTo. Frames before the
        // advent particle's start lifetime has elapsed are filtered out. Example: with a 1.2 s
        // lifetime the camera moves up at 0.7 s and the flight begins after 1.2 s.
        Observable.EveryUpdate()
          .Where(_ => {
            start += Time.deltaTime;
            if (start > adventParticle.startLifetime - 0.5f) {
              itemCollectCamera.depth = 3;
            }
            return start > adventParticle.startLifetime;
          })
          .Subscribe(_ => {
            if(collectParticle.isPlaying && collectParticle.particleCount > 0){
              var renderer = collectParticle.GetComponent<Renderer>();
              if(renderer != null){
                renderer.sortingLayerName = "item_collect_low";
              }
              //受け取るアイテムの要素がいくつあるのかを把握する(首尾よく演出ができた場合は、ここで取得できる要素のすべてが演出され、消滅する)
              ParticleSystem.Particle[] particles = new ParticleSystem.Particle[collectParticle.particleCount];
              int particleNum = collectParticle.GetParticles(particles); //このコールが変数particlesにパーティクルのデータを格納する処理
              for (int i = 0; i < particleNum; i++) {
                var particle = particles[i];
                // t gains one frame time per particle per frame and is capped at startLifetime; it
                // sets the step size along the curve.
                t += Time.deltaTime;
                if (t > startLifetime) {
                  t = startLifetime;
                }
                var particlePosition = collectParticle.transform.TransformPoint(particle.position);
                var startPoint = collectPos;
                Vector3 controlPoint1;
                Vector3 controlPoint2;
                // The curve is built once, from the first particle seen, and runs from that
                // particle to collectPos. The control points are fixed offsets, mirrored in x when
                // the particle starts left of the target.
                if (firstExec) {
                  controlPoint1 = new Vector3(-0.25f, -0, 0);
                  controlPoint2 = new Vector3(-0.5f, -0.25f, 0);
                  if (particlePosition.x < startPoint.x) {
                    controlPoint1 = new Vector3(-controlPoint1.x, controlPoint1.y, 0);
                    controlPoint2 = new Vector3(-controlPoint2.x, controlPoint2.y, 0);//ここを180度回転に設定したので、ここの-マイナスがない場合は左に、-マイナスがある場合は右に飛んでくるはず。
                  }
                  bezier = new Bezier(particlePosition, controlPoint1, controlPoint2, startPoint);
                  firstExec = false;
                }
                // lifeTimeDelta is the curve parameter from 0 to 1, so every particle of the set
                // is placed on the same point, converted back into the particle system's local
                // space.
                var pointAtTime = collectParticle.transform.InverseTransformPoint(bezier.GetPointAtTime(lifeTimeDelta));
                //受け取るアイテムの要素がどこに向かって動いていくかを決めている(上記の制御点の情報をもとに)
                particle.position = pointAtTime;
                // The step grows with t: with t near 0.05 the step is about 0.002. The parameter
                // is clamped at 1, the collectPos end of the curve.
                lifeTimeDelta = Math.Min(lifeTimeDelta += t / 26, 1);
                // Sub-emitter particles are moved onto the same point so trails follow the item.
                foreach(ParticleSystem collectParticleSubEmitter in collectParticleSet.collectParticleSubEmitters){
                  if(collectParticleSubEmitter != null){
                    var rendererSubEmitter = collectParticleSubEmitter.GetComponent<Renderer>();
                    if(rendererSubEmitter != null){
                      rendererSubEmitter.sortingLayerName = "item_collect_low";
                    }
                    if(collectParticleSubEmitter.isPlaying && collectParticleSubEmitter.particleCount > 0){
                      var particlesSubEmitter = new ParticleSystem.Particle[collectParticleSubEmitter.particleCount];
                      int particleNumSubEmitter = collectParticleSubEmitter.GetParticles(particlesSubEmitter);
                      for (int j = 0; j < particleNumSubEmitter; j++) {
                        var particleSubEmitter = particlesSubEmitter[j];
                        particleSubEmitter.position = pointAtTime;
                        particlesSubEmitter[j] = particleSubEmitter;
                      }
                      collectParticleSubEmitter.SetParticles(particlesSubEmitter, particleNumSubEmitter);
                    }
                  }
                }
                // Distance is measured from the particle's position before this frame's move.
                // Beyond 0.5 units the particle shrinks by 0.008 and the array is written back
                // with a count of 1.
                var distance = Vector3.Distance(particlePosition, startPoint);
                if (distance > 0.5f) {
                  particle.startSize -= 0.008f;
                  particles[i] = particle;
                  collectParticle.SetParticles(particles, 1);
                } else {
                  // Within 0.5 units this set finishes once, and the group's completion runs at
                  // most once across all sets.
                  if (!completed) {
                    if (!runCompleteAction) {
                      completeAction();
                      runCompleteAction = true;
                    }
                    Destroy(collectParticleSets.gameObject);
                    completed = true;
                  }
                }
              }
            }
          }).AddTo(collectParticleSet.gameObject);
      }
    }

    /// <summary>
    /// The advent particle plays at the projected position for about 0.7 s; then it is destroyed
    /// and the collect particle, enlarged by degree, is tweened to collectPos. completeAction fires
    /// when the X tween ends and destroys the collect particle and any rare effect.
    /// </summary>
    private void Play(ParticleSystem adventParticle, ParticleSystem collectParticle, Vector3 adventPos, Vector3 collectPos, Action completeAction, bool ScaleOut = false, int rarity = 0, float degree = 5f) {
      collectParticle.gameObject.SetActive(false);
      var renderer = adventParticle.GetComponent<Renderer>();
      if(renderer != null){
        renderer.sortingLayerName = "item_collect_low";
      }
      Vector2 pos = Vector2.zero;
      Vector2 pose = RectTransformUtility.WorldToScreenPoint(Camera.main,adventPos);
      // pos is the point in the item canvas's local space that lies under adventPos, found through
      // screen space. Each effect placed here turns it back into world space through
      // collectibleRect.
      RectTransformUtility.ScreenPointToLocalPointInRectangle(itemCollectCanvas.GetComponent<RectTransform>(), pose, itemCollectCamera, out pos);
      adventParticle.transform.position = collectibleRect.transform.TransformPoint(pos);
      adventParticle.Play();
      // A rarity above 1 adds the rare effect at the same spot, and its removal is appended to
      // completeAction.
      if (rarity > 1 && rareItemGetParticlePrefab != null) {
        CollectParticle iRareItemParticle = Instantiate(rareItemGetParticlePrefab);
        iRareItemParticle.transform.SetParent(collectibleRect);
        iRareItemParticle.transform.position = collectibleRect.transform.TransformPoint(pos);
        iRareItemParticle.adventParticle.Play();
        completeAction += () => {
          DestroyImmediate(iRareItemParticle.gameObject);
          iRareItemParticle = null;
        };
      }
      completeAction += () => {
        DestroyImmediate(collectParticle.gameObject);
        collectParticle = null;
      };
      //ここから、アイテムの要素が表示されてからアイテムを飲み込むタイミングを決める
      float start = Time.deltaTime;
      // FirstOrDefault ends the stream after the first frame past 0.7 s, so the switch happens
      // once. start begins at one frame time, so at 60 fps about 41 further frames pass first.
      Observable.EveryUpdate()
        .Where(_ => {
          start += Time.deltaTime;
          return start > 0.7f; //変数startが出現時演出のライフ時間を越えたら吸収演出に切り替わる。
        })
        .FirstOrDefault()
        .Subscribe(_ => {
          // ここからアイテム出現時のパーティクル演出を消去する処理
          if (adventParticle != null) {
            adventParticle.gameObject.SetActive(false);
            DestroyImmediate(adventParticle.gameObject);
            adventParticle = null;
          }
          collectParticle.gameObject.SetActive(true);
          var collectScale = collectParticle.transform.localScale;
          // With the default degree of 5 the start size becomes five times its prefab value.
          collectParticle.startSize *= degree;
          var zPosition = collectibleRect.transform.TransformPoint(pos);
          collectParticle.transform.position = zPosition;
          collectParticle.Play();
          // X takes 68% and Y 72% of the particle duration, e.g. 0.68 s and 0.72 s for a 1 s
          // duration. The OutSine and InSine pair bends the path, and completion hangs on the
          // shorter X tween, so it runs before Y ends.
          collectParticle.transform.DOMoveX(collectPos.x, collectParticle.duration * 0.68f)
            .SetEase(Ease.OutSine)
            .OnComplete(() => {
              completeAction();
            });
          collectParticle.transform.DOMoveY(collectPos.y, collectParticle.duration * 0.72f)
            .SetEase(Ease.InSine);
          if (ScaleOut) {
            // Halves the scale over the full duration.
            collectParticle.transform.DOScale(collectScale/2, collectParticle.duration);
          }
        });
    }

    /// <summary>
    /// The corner point always has endPos's x and startPos's y, and the result averages start,
    /// corner and end. Example: start (0,0) and end (3,3) give corner (3,0) and result (2,1).
    /// </summary>
    private Vector2 GetPassPoint(Vector2 startPos, Vector2 endPos) {
      Vector2 vec = new Vector2((startPos.x < endPos.x) ? Mathf.Max(startPos.x, endPos.x) : Mathf.Min(startPos.x, endPos.x),
                            (startPos.y < endPos.y) ? Mathf.Min(startPos.y, endPos.y) : Mathf.Max(startPos.y, endPos.y));
      return (startPos + vec + endPos) / 3;
    }

    /// <summary>
    /// adventNum candies are spread at random over the candy sprites. Each sprite type that drew a
    /// candy gets its own advent particle system with one-particle bursts, and each burst later
    /// spawns a sprite that tweens to the candy counter. The full candyCount is added once every
    /// candy has landed.
    /// </summary>
    public void GetCandy(Vector3 adventPos, long candyCount, int adventNum) {
      var spriteNum = candySprites.Length;
      var bursts = new List<ParticleSystem.Burst>[spriteNum];
      var endCollectNum = 0;
      Vector3 collectPos = candyCollectTransform.position;
      System.Random rnd = new System.Random();

      for(int i=0;i < spriteNum;i++){
        bursts[i] = new List<ParticleSystem.Burst>();
      }
      // Example: an adventNum of 3 with the default interval gives bursts at 0, 0.1 and 0.2 s,
      // each in a randomly chosen sprite's list.
      for(int i=0;i < adventNum;i++){
        var index = rnd.Next(spriteNum);
        bursts[index].Add(new ParticleSystem.Burst(i * candyParticleInterval, 1, 1));
      }
      for(int i=0;i < spriteNum;i++){
        var burstList = bursts[i];
        if(burstList.Count == 0){
          continue;
        }
        var adventParticleSystem = Instantiate(adventParticleSystemPrefab);
        adventParticleSystem.transform.position = adventPos;
        var adventParticles = new ParticleSystem.Particle[burstList.Count];
        var adventParticleSystemRenderer = adventParticleSystem.GetComponent<ParticleSystemRenderer>();
        var candySprite = candySprites[i];
        // The first burst's particle ends its life at startDelay plus startLifetime, and
        // collectDelayTime starts collecting slightly earlier; e.g. 0 + 1.0 − 0.02 gives 0.98 s.
        float waitSec = adventParticleSystem.startDelay + adventParticleSystem.startLifetime - collectDelayTime;
        // One timer per burst at its burst time. SelectMany starts these only after the waitSec
        // timer fires, so each collection happens waitSec after its burst.
        var timersStream = Observable.Merge(burstList.Select(x => Observable.Timer(TimeSpan.FromSeconds(x.time))));
        adventParticleSystem.emission.SetBursts(burstList.ToArray());
        adventParticleSystemRenderer.sortingLayerName = "item_collect_low";
        adventParticleSystemRenderer.material.mainTexture = candySprite.texture;
        Observable.Timer(TimeSpan.FromSeconds(waitSec))
                .SelectMany(timersStream)
                .Subscribe(j => {
                  adventParticleSystem.GetParticles(adventParticles);
                  var particle = adventParticles[j];
                  var collectParticleSystem = Instantiate(kiraParticleSystemPrefab);
                  var collectSpriteRenderer = collectParticleSystem.gameObject.AddComponent<SpriteRenderer>();
                  collectSpriteRenderer.sprite = candySprite;
                  collectSpriteRenderer.sortingLayerName = "item_collect_low";
                  // The position goes from the advent particle's world point through the main
                  // camera's viewport into the item camera's world space.
                  collectParticleSystem.transform.position = itemCollectCamera.ViewportToWorldPoint(mainCamera.WorldToViewportPoint(adventParticleSystem.transform.TransformPoint(particle.position)));
                  collectParticleSystem.transform.Rotate(0f,0f,particle.rotation);
                  var moveX = collectParticleSystem.transform.DOMoveX(collectPos.x, candyCollectTime);
                  // Completion is tied to the Y tween: the candy is destroyed, counted and given
                  // its sound; endCollectNum is what the closing wait checks.
                  var moveY = collectParticleSystem.transform.DOMoveY(collectPos.y, candyCollectTime).OnComplete(() => {
                    Destroy(collectParticleSystem.gameObject);
                    endCollectNum++;
                    if(candyCollectSound != null){
                      var se = Instantiate(candyCollectSound);
                      se.Play();
                      se.DestroyOnFinish();
                    }
                });
                  // Curve easing is used only when custom is set and both curves exist; otherwise
                  // the Ease values with overshoot apply.
                  if(!custom || curveX == null || curveY == null){
                    moveX.SetEase(easeX, overshoot);
                    moveY.SetEase(easeY, overshoot);
                  }else{
                    moveX.SetEase(curveX);
                    moveY.SetEase(curveY);
                  }
                  collectParticleSystem.transform.DORotate(new Vector3(0,0,candyRotation), candyCollectTime, RotateMode.FastBeyond360);
                  collectParticleSystem.transform.DOScale(new Vector3(0.8f,0.8f), candyCollectTime);
                }, () => {
                  // Runs once every timer of this sprite type has fired, removing its advent
                  // system.
                  Destroy(adventParticleSystem.gameObject);
                });
        adventParticleSystem.Play();
      }
      // Polls each frame until all adventNum candies have landed, then adds candyCount once. With
      // an adventNum of 0 the condition holds on the first frame, so the candy is added with no
      // flight. AddTo ties the wait to this manager's GameObject.
      Observable.EveryUpdate()
        .Where(_ => {
          return endCollectNum >= adventNum;
        })
        .FirstOrDefault()
        .Subscribe(_ => {
          Menu.Instance.topMenu.AddCandy(candyCount);
        }).AddTo(gameObject);
    }
  }
}
