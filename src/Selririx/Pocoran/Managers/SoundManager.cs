/*
 * Wraps a CRI Atom CriAtomSource so that a cue can be set up in the inspector. CreateAudio, which
 * Start, Init and InitPlay all call, copies the cue sheet, cue name, loop, volume, fade times and
 * 3D settings onto the source and applies the user's volume setting. Play, Play(AudioName) and the
 * animation-event entry points start playback with the volume from VolumeSettingManager: the BGM
 * level for BGM, the SE level for every other sheet. The static CleaningPlayBgm stops BGM objects
 * playing other cues and makes sure the requested BGM is playing in one instance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

namespace Selririx.Pocoran.Managers
{
    public class SoundManager : MonoBehaviour
    {
        /// <summary>
        /// The member name is used as the cue sheet name; BGM also selects the BGM volume setting
        /// and allows the fader.
        /// </summary>
        public enum CueSheet
        {
            BGM,
            SE,
            JINGLE,
            EVENT_BGM,
            MENU,
        }

        /// <summary>
        /// The member name is used as the cue name and to match a game variable; NotSelected and
        /// Silent mean no cue and make CreateAudio do nothing.
        /// </summary>
        public enum AudioName
        {
            NotSelected,
            Silent,
            Bgm_Gacha,
            Bgm_Garden,
            Bgm_Opening,
            Bgm_Outing,
            Bgm_Room,
            Bgm_Shop,
            QuestGeneration,
            LevelUp,
            QuestClear,
            Evolution_Open,
            Gacha_GetItem_Sr,
            Athletic_CutTree,
            Athletic_Fishing_Hit_R,
            Athletic_Fishing_Hit_Sr,
            Athletic_Fishing_Splashdown,
            Athletic_PushConfetti,
            Athletic_RepairBridge,
            Athletic_Switch,
            Bell,
            Btn_Off,
            Btn_On,
            CandyPot_Open,
            Chara_Exclamation,
            Chara_Fishing_Throw,
            Chara_Greeting,
            Chara_Jump_Long,
            Chara_Jump_Short,
            Chara_Run,
            Chara_Search,
            Chara_Sleep,
            Chara_SlidingBed,
            Chara_Walk,
            Dog_VoiceBeGlad,
            Dog_VoiceDefault,
            Door_Close,
            Door_Open,
            Evolution_Completion,
            Evolution_Start,
            FieldPointer,
            Fountain,
            FriendballAppearance,
            Gacha_GetItem_Normal,
            Gacha_OpenKey,
            Gacha_OpenTreasureBox,
            GachaBubble_Little,
            GachaBubble_Lot,
            GameStart,
            Gardening_Bucket,
            Gardening_Rake,
            Gardening_Shovel,
            GetDrop,
            GetFlower,
            GetFriendball,
            GetItem,
            Icon_Candy,
            Icon_Diamond,
            Icon_Exp,
            Icon_Property,
            Interphone,
            ItemBalloon,
            Menu_In,
            Menu_Out,
            Negative,
            ObjectPointer,
            OpenHome,
            Ovation,
            Popup_GetItem,
            Punyu_VoiceDefault,
            Punyu_VoiceSmash,
            Ripple,
            SowSeed,
            Swing_Swing,
            Watering,
            Wave_WaterSurface,
            Wave_Wharf,
            Bear_VoiceBeGlad,
            Cat_VoiceBeGlad,
            Squirrel_VoiceBeGlad,
            Rabbit_VoiceBeGlad,
            GetAllItem,
            Evolution,
            FeildPointer2,
            Icon_Candy2,
            ItemRotation,
            SlidingDoor_Close,
            SlidingDoor_Open,
            Switch_RoomLight,
            Event_Bgm1,
            Event_Jingle1,
            Event_Se1,
            Help,
            Punyu_VoiceDefault_3D,
            Good,
            PunyuGhost_VoiceEscape,
            PunyuGhost_VoiceDefault,
            SwingDoor,
            Event_Bgm2,
            Event_Jingle2,
            Event_Se2,
            Mochitsuki,
            Stamp,
            Event_Bgm1_3D,
            Event_Bgm2_3D,
            Event_Jingle1_3D,
            Event_Jingle2_3D,
            Event_Se1_3D,
            Event_Se2_3D,
            Event_Se3,
            Event_Se4,
            Event_Se5,
            Event_Se3_3D,
            Event_Se4_3D,
            Event_Se5_3D,
            Bran_Open,
            Bran_Close,
            HuriHuri,
            CatHermit_VoiceDefault,
            ThrowMoneyOffer,
            Punyu_VoiceMagic,
            PachiPachi,
            WindCut,
            RinRin,
            PunyuDog_VoiceDefault,
            RankUp,
            CafeDoor_Open,
            CafeDoor_Close,
            Fall,
            Start,
            Goal,
            Gesture,
            PicoPicoHammer,
            LabyrinthGate,
            Train_Departure,
            Train_Arrival,
            Train_Running,
            Train_Horn,
            Cannon,
        }
        public CueSheet cueSheet;                       //　キューシート
        public AudioName audioName;                     //　キュー名
        public bool loop;                               //　ループ
        public bool playOnStart;                        //　起動時再生
        public bool lowLatency;                         //　低レイテンシ
        public bool dontDestroyOnLoad;                  //　シーン遷移で破棄しない
        public int startTime;                           //　開始時間
        public int fadeinMilliSec;                      //　フェードイン（ミリ秒）
        public int fadeoutMilliSec;                     //　フェードアウト（ミリ秒）
        public float volume = 1.0f;                     //　ボリューム
        /// <summary>
        /// Delay before the fade-in starts; it is applied only when a BGM fader is attached.
        /// </summary>
        public int fadeInStartOffsetMilliSec = 300;     //　フェードインの遅延開始時間（ミリ秒）
        public bool positioning3d;                      //　3Dポジショニング
        /// <summary>
        /// Written to the CRI game variable whose name equals the cue name, if such a variable
        /// exists.
        /// </summary>
        [Range(0, 1)]
        public float variableValue;                     //  ゲーム変数
        [HideInInspector]
        public CriAtomSource audioSource;               //　オーディオソース
        private static bool isAwaked = false;           //　スリープ中フラグ
        /// <summary>
        /// One shared instance of the 1.5 s wait, reused by every Destroying coroutine.
        /// </summary>
        private static WaitForSeconds waitDestroySec = new WaitForSeconds(1.5f);

        #region 初期処理
        /// <summary>
        /// Enum.Parse is case-sensitive, so "Bell" gives AudioName.Bell, while "bell", null or
        /// empty text throws and falls back to NotSelected.
        /// </summary>
        public AudioName GetAudioName(string audioName)
        {
            AudioName value;
            try
            {
                value = (AudioName)Enum.Parse(typeof(AudioName), audioName);
            } catch(Exception)
            {
                value = AudioName.NotSelected;
            }
            return value;
        }

        private void Awake()
        {
            //　DontDestroyOnLoad設定
            if (dontDestroyOnLoad) DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// Both branches end in CreateAudio; whether the cue starts by itself is left to the
        /// source's playOnStart flag.
        /// </summary>
        private void Start()
        {
            if (playOnStart) InitPlay();
            else CreateAudio();
        }

        public SoundManager Init()
        {
            CreateAudio();
            return this;
        }
        public void InitPlay()
        {
            CreateAudio();
        }

        /// <summary>
        /// Returns the configured source, or the current field (possibly null) when the cue is
        /// Silent or NotSelected.
        /// </summary>
        public CriAtomSource CreateAudio()
        {
            if (!audioName.Equals(AudioName.Silent) && !audioName.Equals(AudioName.NotSelected))
            {
                // An existing CriAtomSource is reused only if its cueName already equals this cue;
                // otherwise another component is added next to it.
                if (audioSource == null)
                {
                    // オーディオソース生成
                    audioSource = gameObject.GetComponent<CriAtomSource>();
                    if (audioSource == null || (audioSource != null && !audioSource.cueName.Equals(audioName.ToString())))
                    {
                        audioSource = gameObject.AddComponent<CriAtomSource>();
                    }
                }

                audioSource.cueSheet = cueSheet.ToString();         //　キューシート
                audioSource.cueName = audioName.ToString();         //　キュー名
                audioSource.loop = loop;                            //　ループ
                audioSource.androidUseLowLatencyVoicePool = lowLatency; //　低レイテンシ
                audioSource.volume = volume;                        //　ボリューム
                audioSource.playOnStart = playOnStart;              //　起動時再生
                audioSource.use3dPositioning = positioning3d;       //　3Dポジショニング
                if (positioning3d) audioSource.player.Set3dListener(CriAtomListener.sharedNativeListener);//　動的変更
                audioSource.startTime = startTime;                  //　開始時間

                // ボイスの場合は、AttachFaderを行うまでフェードイン出来ないので、その設定をしています。
                if (cueSheet == CueSheet.BGM)
                {
                    if (fadeinMilliSec > 0 || fadeoutMilliSec > 0)
                    {
                        audioSource.player.AttachFader();                               //　フェーダーアタッチ
                        audioSource.player.SetFadeInStartOffset(fadeInStartOffsetMilliSec); //　フェードインの開始時間
                        audioSource.player.SetFadeInTime(fadeinMilliSec);               //　フェードイン時間
                        audioSource.player.SetFadeOutTime(fadeoutMilliSec);             //　フェードアウト時間
                    }
                }

                //　キュー名がゲーム変数に存在していた場合はゲーム変数を動的に変更
                if (CriAtomEx.GetNumGameVariables() > 0)
                {
                    for (int c = 0; c < CriAtomEx.GetNumGameVariables(); c++)
                    {
                        CriAtomEx.GameVariableInfo varInfo = new CriAtomEx.GameVariableInfo();
                        if (CriAtomEx.GetGameVariableInfo((ushort)c, out varInfo) && varInfo.name.Equals(audioName.ToString()))
                        {
                            CriAtomEx.SetGameVariable(varInfo.name, variableValue);
                            break;
                        }
                    }
                }
                // Overwrites the raw volume set above with the settings-scaled volume.
                SetSettingVolume();
            }
            return audioSource;
        }

        /// <summary>
        /// 再生
        /// (SetSettingVolume(); CreateAudio.Play();の処理には文法上の不具合を検知するため、下記の再生処理を使用してください)
        /// </summary>
        public void Play()
        {
            SetSettingVolume();
            StartCoroutine(PlayPrepare());
        }

        ///　↓再生前処理
        private IEnumerator PlayPrepare()
        {
            // Waits across frames until a source exists, for example one created by Start's
            // CreateAudio.
            yield return new WaitWhile(() => audioSource == null);
            audioSource.Play();
        }
        #endregion

        #region 再生・停止処理
        /// <summary>
        /// 再生
        /// </summary>
        /// <param name="name"></param>
        public void Play(AudioName name)
        {
            // Does nothing while the source is already in Playing status or has not been created.
            if (audioSource != null && (name != AudioName.NotSelected && name != AudioName.Silent))
            {
                if (audioSource.status != CriAtomSource.Status.Playing)
                {
                    // Moves playback to the JINGLE sheet when that sheet lists the cue in the
                    // audioName field; otherwise the source keeps its current sheet.
                    CriAtomExAcb acb = CriAtom.GetAcb(CueSheet.JINGLE.ToString());
                    CriAtomEx.CueInfo[] cueList = acb.GetCueInfoList();
                    foreach (CriAtomEx.CueInfo info in cueList)
                    {
                        if (info.name.Equals(audioName.ToString()))
                        {
                            audioSource.cueSheet = CueSheet.JINGLE.ToString();
                            break;
                        }
                    }

                    // Forces 3D positioning on regardless of positioning3d.
                    audioSource.use3dPositioning = true;
                    SetSettingVolume();
                    audioSource.Play(name.ToString());
                }
            }
        }

        /// <summary>
        /// 停止
        /// </summary>
        public void Stop()
        {
            // Only a status other than Stop or PlayEnd triggers a stop, per IsPlaying.
            if (audioSource != null && IsPlaying())
            {
                audioSource.player.Stop();
            }
        }

        /// <summary>
        /// 一時停止
        /// </summary>
        public void Pause(bool pause)
        {
            if (audioSource != null && IsPlaying())
            {
                audioSource.Pause(pause);
            }
        }
        #endregion

        #region アニメーションイベント
        /// <summary>
        /// アニメーションイベントにて、CriAtomSourceが使用できないため、string読み込み for Animation
        /// </summary>
        /// <param name="audioName"></param>
        public void PlayOnName(string audioName)
        {
            PlayOnAnimationEvent(GetAudioName(audioName));
        }

        /// <summary>
        /// 他のオブジェクトに設定されているオーディオを再生 for Animation
        /// </summary>
        /// <param name="audioName"></param>
        public void PlayOnAnimationEvent(AudioName audioName)
        {
            // NotSelected is ignored and Silent stops playback. Any other cue becomes the current
            // audioName (which the JINGLE lookup in Play reads), creates the source if needed and
            // plays the cue.
            switch (audioName)
            {
                case AudioName.NotSelected:
                    break;
                //　無音はストップ
                case AudioName.Silent:
                    Stop();
                    break;
                default:
                    this.audioName = audioName;
                    if (audioSource == null) CreateAudio();
                    Play(audioName);
                    break;
            }
        }
        #endregion

        /// <summary>
        /// キュー再生後破棄コルーチンを起動
        /// </summary>
        public void DestroyOnFinish()
        {
            StartCoroutine(Destroying());
        }

        /// <summary>
        /// The fixed 1.5 s wait comes first, so the object lives at least that long even when
        /// nothing is playing; it is then destroyed once playback ends.
        /// </summary>
        private IEnumerator Destroying()
        {
            yield return waitDestroySec;
            yield return new WaitWhile(() => IsPlaying());
            Destroy(gameObject);
        }

        #region セッティングのサウンドに関する処理
        //　セッティングボリューム設定
        public void SetSettingVolume()
        {
            if (audioSource != null)
            {
                var vsManager = Framework.ApplicationMonoBehaviour<Manager.VolumeSettingManager>.Instance;
                float volume_sources = cueSheet == CueSheet.BGM ? vsManager.Bgm : vsManager.Se;
                volume_sources *= volume;
                audioSource.volume = volume_sources;
            }
        }
        #endregion

        /// <summary>
        /// オーディオ再生状態チェック
        /// </summary>
        /// <returns></returns>
        public bool IsPlaying()
        {
            if (audioSource == null) return false;
            CriAtomSource.Status s = audioSource.status;
            if (s == CriAtomSource.Status.Stop
                || s == CriAtomSource.Status.PlayEnd) return false;

            return true;
        }

        #region デバッグ
        /// <summary>
        /// 複数存在する場合は同時再生を抑制する処理。
        /// </summary>
        public static void CleaningPlayBgm(AudioName mainBgmName, SoundManager mainBgm = null)
        {
            // BGM本体の処理
            List<SoundManager> mainBgms = new List<SoundManager>();
            SoundManager mSe;
            foreach (var Obj in FindObjectsOfType(typeof(SoundManager)))
            {
                mSe = (SoundManager)Obj;
                if (mSe.cueSheet == CueSheet.BGM)
                {
                    if (mSe.audioName != mainBgmName)
                    {
                        mSe.Stop();
                        Destroy(mSe.gameObject, 5f);
                    }
                    else
                    {
                        mainBgms.Add(mSe);
                    }
                }
            }

            // BGMが複数、再生中かチェックして
            if (mainBgms.Count > 1)
            {
                bool isPlaying = false;
                for (int i = 0; i < mainBgms.Count; i++)
                {
                    if (!mainBgms[i].IsPlaying())
                    {
                        DestroyImmediate(mainBgms[i].gameObject);
                        mainBgms[i] = null;
                    }
                    else
                    {
                        isPlaying = true;
                    }
                }
                // A new instance is created from the prefab only when no match was playing.
                if (!isPlaying && mainBgm != null)
                {
                    SoundManager bgmPrefab = Instantiate(mainBgm);
                    // Play is called only when the new instance will not start itself through
                    // playOnStart.
                    if (!bgmPrefab.playOnStart) bgmPrefab.Play();
                }
            }
            else if (mainBgms.Count == 0)
            {
                if (mainBgm != null)
                {
                    SoundManager bgmPrefab = Instantiate(mainBgm);
                    if (!bgmPrefab.playOnStart) bgmPrefab.Play();
                }
            }
            else
            {
                // A single match is started only if it is not already playing.
                if (!mainBgms[0].IsPlaying()) mainBgms[0].Play();
            }
        }

        void OnApplicationPause(bool pauseStatus)
        {
        }
        #endregion
    }
}
