/*
 * Keeps a shared registry of matching games keyed by id, so other code can look a game up or
 * subscribe to its start and end events before the scene object has registered. Entry, cancel,
 * play start and play end are sent as RPCs to all clients, and each client keeps its own reactive
 * lists of waiting and playing players from them. Only the master client picks the start time and
 * broadcasts game start and end. Each client whose own player is waiting then moves itself into
 * the playing list with its own RPC. After Start has registered the game and the client is in a
 * room, Spawn repeats a request until the master replies with OnInitialize, which sends its
 * current lists and start time; removals that arrive before that reply are queued and applied to
 * the snapshot.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Managers.Outing;
using Selririx.Pocoran.Manager;
using UniRx;

/// <summary>
/// マッチングゲーム
/// エントランス・クエスト共通で使用しているマッチングゲーム。プレイヤーが集まったかの判定など
/// </summary>
public abstract class MatchingGameSystem : Selririx.Framework.CustomMonoBehaviour {

    /// <summary>
    /// Key in the shared registry; a later Start with the same id replaces the earlier entry.
    /// </summary>
    [SerializeField] protected int id;
    /// <summary>
    /// Assigned to the view in Start, before any RPC is sent, so this scene object has the same
    /// view id on every client.
    /// </summary>
    [SerializeField] protected int fixedPhotonViewId;
    /// <summary>
    /// Only exposed through MinPlayerCount here; IsSatisfied checks maxPlayerCount alone.
    /// </summary>
    [SerializeField] protected int minPlayerCount;
    /// <summary>
    /// Entry needs the waiting count to be strictly below this, so with a value of 4 and 4 players
    /// waiting, Entry returns false.
    /// </summary>
    [SerializeField] protected int maxPlayerCount;
    /// <summary>
    /// Optional; when it is absent, GetRequirement returns null and nothing is consumed at game
    /// start.
    /// </summary>
    [SerializeField] private ConsumeOnlyTaskController _consumeOnlyTaskController;
    [SerializeField] private PhotonView _photonView;

    /// <summary>
    /// Static and created lazily, by whichever runs first: the Games getter or Start.
    /// </summary>
    private static UniRx.ReactiveDictionary<int, MatchingGameSystem> games;
    /// <summary>
    /// Ids of players whose cancel or start-play arrived before initialization finished; created on
    /// first use and filtered out of the master's snapshot in OnInitialize.
    /// </summary>
    private List<int> removeEntryPlayers;
    private List<int> removePlayingPlayers;

    // プロパティ

    public static UniRx.IReadOnlyReactiveDictionary<int, MatchingGameSystem> Games {
        get {
            // Creating the dictionary here lets callers observe additions before any game has run
            // Start.
            return games ?? ( games = new UniRx.ReactiveDictionary<int, MatchingGameSystem>() );
        }
    }

    public PhotonView photonView {
        get { return _photonView; }
    }

    public UniRx.IReadOnlyReactiveCollection<OutingPlayerController> EntryPlayers {
        get {
            return entryPlayers;
        }
    }

    public UniRx.IReadOnlyReactiveCollection<OutingPlayerController> PlayingPlayers {
        get {
            return playingPlayers;
        }
    }

    private UniRx.ReactiveCollection<OutingPlayerController> entryPlayers = new UniRx.ReactiveCollection<OutingPlayerController>();
    private UniRx.ReactiveCollection<OutingPlayerController> playingPlayers = new UniRx.ReactiveCollection<OutingPlayerController>();
    private UniRx.ReactiveProperty<bool> isPlaying;

    public virtual UniRx.IReadOnlyReactiveProperty<bool> IsPlaying {
        get {
            // ObserveCountChanged(false) does not emit the current count, so the initial value
            // comes from ToReactiveProperty; with 2 players already playing it starts true, and it
            // turns false when the count drops to 0.
            return isPlaying ?? ( isPlaying = playingPlayers.ObserveCountChanged( false ).Select( x => {
                return x > 0;
            } ).ToReactiveProperty( playingPlayers.Count > 0 ) );
        }
    }

    // イベント観測用
    protected UniRx.Subject<MatchingGameSystem> onStartGame = new UniRx.Subject<MatchingGameSystem>();
    protected UniRx.Subject<MatchingGameSystem> onEndGame = new UniRx.Subject<MatchingGameSystem>();
    protected UniRx.Subject<PhotonPlayer> onSpawn = new UniRx.Subject<PhotonPlayer>();
    /// <summary>
    /// An AsyncSubject hands its last value to subscribers that arrive after completion, so late
    /// observers still learn of initialization; Initialized reads its completed flag.
    /// </summary>
    protected UniRx.AsyncSubject<UniRx.Unit> onInitialized = new UniRx.AsyncSubject<UniRx.Unit>();

    public System.IObservable<MatchingGameSystem> OnStartGameAsObservable {
        get { return onStartGame; }
    }

    public System.IObservable<MatchingGameSystem> OnEndGameAsObservable {
        get { return onEndGame; }
    }

    public System.IObservable<PhotonPlayer> OnSpawnAsObservable {
        get { return onSpawn; }
    }

    public System.IObservable<UniRx.Unit> OnInitializedAsObservable {
        get { return onInitialized; }
    }

    // プロパティ

    /// <summary>
    /// ゲーム開始までの初期化が完了しているかどうか
    /// </summary>
    public bool Initialized {
        get { return onInitialized.IsCompleted; }
    }

    /// <summary>
    /// 最小プレイヤー人数
    /// </summary>
    public int MinPlayerCount {
        get { return minPlayerCount; }
    }

    /// <summary>
    /// 最大プレイヤー人数
    /// </summary>
    public int MaxPlayerCount {
        get { return maxPlayerCount; }
    }

    /// <summary>
    /// 自分がゲーム中かどうか
    /// </summary>
    public bool IsPlayingMyPlayer { get; protected set; }

    /// <summary>
    /// 自分が待機中かどうか
    /// </summary>
    public bool IsWaitingMyPlayer { get; protected set; }

    /// <summary>
    /// ゲームの開始時間
    /// </summary>
    public DateTime StartTime { get; protected set; }

    /// <summary>
    /// ゲーム情報を取得する
    /// </summary>
    public static System.IObservable<MatchingGameSystem> GetGame( int id ) {
        // A registered game is returned at once; otherwise the stream waits for that id to be
        // added to the registry and completes after the first match.
        if ( Games.ContainsKey( id ) ) {
            return Observable.Return( Games[id] );
        }
        else {
            return Games.ObserveAdd().Where( x => x.Key == id ).Select( x => x.Value ).Take( 1 );
        }
    }

    /// <summary>
    /// ゲームのスタート時にイベントを登録する
    /// </summary>
    public static System.IObservable<MatchingGameSystem> OnStartGameById( int id ) {
        if ( Games.ContainsKey( id ) ) {
            return Games[id].OnStartGameAsObservable;
        }
        else {
            // Switch subscribes to the start events of the game once it is added, and moves over
            // to a newer game if another one is added under the same id.
            return Games.ObserveAdd().Where( x => x.Key == id ).Select( x => x.Value.OnStartGameAsObservable ).Switch();
        }
    }

    /// <summary>
    /// ゲームの終了時にイベントを登録する
    /// </summary>
    public static System.IObservable<MatchingGameSystem> OnEndGameById( int id ) {
        if ( Games.ContainsKey( id ) ) {
            return Games[id].OnEndGameAsObservable;
        }
        else {
            return Games.ObserveAdd().Where( x => x.Key == id ).Select( x => x.Value.OnEndGameAsObservable ).Switch();
        }
    }

    /// <summary>
    /// ゲームに参加表明する
    /// </summary>
    public static bool Entry( int id ) {
        // An unknown id counts as a failed entry.
        if ( !Games.ContainsKey( id ) ) {
            return false;
        }
        return Games[id].Entry();
    }

    /// <summary>
    /// ゲームに参加表明する
    /// </summary>
    public bool Entry() {
        // Only checks the local waiting count; the player is actually added when the OnStartEntry
        // RPC arrives, so true means the request was sent, not that the player is already in the
        // list.
        bool satisfied = IsSatisfied();

        // 条件を満たしていたら開始処理
        if ( satisfied ) {
            StartEntry();
        }

        return satisfied;
    }

    /// <summary>
    /// ゲームへの参加をキャンセル
    /// </summary>
    public static void Cancel( int id ) {
        // An unknown id is ignored.
        if ( !Games.ContainsKey( id ) ) {
            return;
        }
        Games[id].Cancel();
    }

    /// <summary>
    /// ゲームへの参加をキャンセル
    /// </summary>
    public void Cancel() {
        // Sends the cancel without checking that this player is waiting; removing a player that is
        // not in the list changes nothing.
        StartCancel();
    }

    // コールバック
    protected virtual void Start() {
        photonView.viewID = fixedPhotonViewId;

        // ゲーム登録
        ( games ?? ( games = new UniRx.ReactiveDictionary<int, MatchingGameSystem>() ) )[id] = this;

        // プレイヤー出入りでイベント
        EntryPlayers.ObserveAdd()
            .SelectMany( x => OutingPlayerManager.OnPlayerDisconnectedAsObservable( x.Value )
                .TakeUntil( EntryPlayers.ObserveRemove().Where( y => x.Value == y.Value ) ) )
            .Subscribe( x => {
                entryPlayers.Remove( x );
            } );

        // プレイヤー出入りでイベント
        PlayingPlayers.ObserveAdd()
            .SelectMany( x => OutingPlayerManager.OnPlayerDisconnectedAsObservable( x.Value )
                .TakeUntil( PlayingPlayers.ObserveRemove().Where( y => x.Value == y.Value ) ) )
            .Subscribe( x => {
                playingPlayers.Remove( x );
            } );

        // ルームに入った状態ならそのまま開始
        if ( PhotonNetwork.inRoom ) {
            Spawn();
        }
        // そうじゃないなら入室したタイミングを監視
        else {
            PhotonManager.Instance.OnJoinedRoomObservable.Subscribe( _ => {
                Spawn();
            } );
        }
    }

    void OnDestroy() {
        // Removes by id without checking which instance is stored under it.
        games.Remove( id );
    }

    /// <summary>
    /// クエストの消費物などの情報を取得
    /// </summary>
    public Selririx.Pocoran.Models.Requirement GetRequirement() {
        // Uses Unity's object truth test, so a destroyed controller is treated as absent.
        return _consumeOnlyTaskController ? _consumeOnlyTaskController.FieldObject.requirement : null;
    }

    /// <summary>
    /// ゲーム開始条件を満たしているかどうか
    /// </summary>
    protected virtual bool IsSatisfied() {
        // Virtual so subclasses can add conditions to the entry check.
        return EntryPlayers.Count < maxPlayerCount;
    }

    /// <summary>
    /// 参加しているプレイヤーを追加する
    /// </summary>
    private void AddEntryPlayer( int playerId ) {
        // FindPlayer can return null when the player is not known locally; then nothing is added,
        // and duplicates are skipped.
        var player = OutingPlayerManager.Instance.FindPlayer( playerId );
        if ( player != null && !entryPlayers.Contains( player ) ) {
            // マッチングゲームの待機メンバーに自分が参加している
            if ( player.photonView.isMine ) {
                IsWaitingMyPlayer = true;
            }

            entryPlayers.Add( player );
        }

        // AddEntryPlayer が削除予約にいる場合は削除
        if ( !onInitialized.IsCompleted && removeEntryPlayers != null && removeEntryPlayers.Contains( playerId ) ) {
            removeEntryPlayers.Remove( playerId );
        }
    }

    /// <summary>
    /// 参加しているプレイヤーを削除する
    /// </summary>
    private void RemoveEntryPlayer( int playerId ) {
        // ゲーム初期化が完了していたらそのまま削除
        if ( onInitialized.IsCompleted ) {
            // After initialization, removal applies at once; an unknown player is ignored.
            OutingPlayerController player = OutingPlayerManager.Instance.FindPlayer( playerId );
            if ( player == null ) {
                return;
            }

            // マッチングゲームの待機メンバーから自分が退室した場合
            if ( player.photonView.isMine ) {
                IsWaitingMyPlayer = false;
            }

            entryPlayers.Remove( player );
        }
        // ゲーム初期化が終わっていなかったら削除予約リストに追加
        else {
            // Before initialization, the master's snapshot may still list this player, so the id
            // is queued for OnInitialize to filter out.
            if ( removeEntryPlayers == null ) {
                removeEntryPlayers = new List<int>();
            }
            removeEntryPlayers.Add( playerId );
        }
    }

    /// <summary>
    /// プレイ中のプレイヤーを追加する
    /// </summary>
    private void AddPlayingPlayer( int playerId ) {
        OutingPlayerController player = OutingPlayerManager.Instance.FindPlayer( playerId );
        if ( player != null && !playingPlayers.Contains( player ) ) {
            // マッチングゲームのプレイ中メンバーに自分がいる
            if ( player.photonView.isMine ) {
                IsPlayingMyPlayer = true;
            }

            playingPlayers.Add( player );
        }

        // AddPlayingPlayer が削除予約にいる場合は削除
        if ( !onInitialized.IsCompleted && removePlayingPlayers != null && removePlayingPlayers.Contains( playerId ) ) {
            removePlayingPlayers.Remove( playerId );
        }
    }

    /// <summary>
    /// プレイ中のプレイヤーを削除する
    /// </summary>
    private void RemovePlayingPlayer( int playerId ) {
        // ゲーム初期化が完了していたらそのまま削除
        if ( onInitialized.IsCompleted ) {
            OutingPlayerController player = OutingPlayerManager.Instance.FindPlayer( playerId );
            if ( player == null ) {
                return;
            }

            // マッチングゲームに自分が参加している場合は退室処理
            if ( player.photonView.isMine ) {
                IsPlayingMyPlayer = false;
            }

            playingPlayers.Remove( player );
        }
        // ゲーム初期化が終わっていなかったら削除予約リストに追加
        else {
            if ( removePlayingPlayers == null ) {
                removePlayingPlayers = new List<int>();
            }
            removePlayingPlayers.Add( playerId );
        }
    }

    /// <summary>
    /// ゲームへの参加をキャンセル
    /// </summary>
    protected void StartCancel() {
        // PhotonTargets.All also runs the RPC on this client, so the local lists change the same
        // way as everyone else's.
        _photonView.RPC( "OnCancel", PhotonTargets.All, PhotonNetwork.player.ID );
    }

    /// <summary>
    /// ゲームへの参加を表明
    /// </summary>
    protected void StartEntry() {
        _photonView.RPC( "OnStartEntry", PhotonTargets.All, PhotonNetwork.player.ID );
    }

    /// <summary>
    /// ゲームを開始
    /// </summary>
    protected void StartGame() {
        // マスタークライアントでないならskip
        if ( !PhotonNetwork.isMasterClient ) {
            return;
        }

        StartTime = DateTimeManager.Instance.GetManagedTime();

        // Sent as ToBinary so every client rebuilds the exact same DateTime with FromBinary.
        _photonView.RPC( "OnStartGame", PhotonTargets.All, StartTime.ToBinary() );
    }

    /// <summary>
    /// ゲームを開始
    /// </summary>
    protected void StartGameSafe() {
        // マスタークライアントなら普通に処理
        if ( PhotonNetwork.isMasterClient ) {
            StartGame();
        }
        // そうじゃないならマスタークライアントが切り替わって、他で呼び出すまで待つ
        else {
            // A non-master waits until a master switch makes it the master, and stops waiting once
            // any OnStartGame arrives, so the game is not started twice.
            PhotonManager.Instance.OnMasterClientSwitchObservable
                .Where( _ => PhotonNetwork.isMasterClient )
                .TakeUntil( OnStartGameAsObservable )
                .Subscribe( _ => StartGame() );
        }
    }

    /// <summary>
    /// プレイを開始
    /// </summary>
    protected void StartPlay() {
        _photonView.RPC( "OnStartPlay", PhotonTargets.All, PhotonNetwork.player.ID );
    }

    /// <summary>
    /// ゲームを終了
    /// </summary>
    protected void EndGame() {
        // マスタークライアントでないならskip
        if ( !PhotonNetwork.isMasterClient ) {
            return;
        }

        _photonView.RPC( "OnEndGame", PhotonTargets.All );
    }

    /// <summary>
    /// ゲームを終了
    /// </summary>
    protected void EndGameSafe() {
        // マスタークライアントなら普通に処理
        if ( PhotonNetwork.isMasterClient ) {
            EndGame();
        }
        // そうじゃないならマスタークライアントが切り替わって、他で呼び出すまで待つ
        else {
            PhotonManager.Instance.OnMasterClientSwitchObservable
                .Where( _ => PhotonNetwork.isMasterClient )
                .TakeUntil( OnEndGameAsObservable )
                .TakeUntil( IsPlaying.Where( x => !x ) )
                .Subscribe( _ => EndGame() );
        }
    }

    /// <summary>
    /// プレイを終了
    /// </summary>
    protected void EndPlay() {
        // Each client sends this only for its own player, from OnEndGame.
        _photonView.RPC( "OnEndPlay", PhotonTargets.All, PhotonNetwork.player.ID );
    }

    /// <summary>
    /// 初期化を開始する
    /// </summary>
    protected void Spawn() {
        // Repeats the request every 5 seconds until OnInitialize completes onInitialized, and
        // stops when the gameObject is destroyed.
        Observable.Interval( TimeSpan.FromSeconds( 5 ) )
            .TakeUntil( OnInitializedAsObservable )
            .Subscribe( _ => {
                _photonView.RPC( "OnSpawn", PhotonTargets.All );
            } )
            .AddTo( gameObject );

        // The immediate request avoids waiting 5 seconds for the first interval tick.
        _photonView.RPC( "OnSpawn", PhotonTargets.All );
    }

    /// <summary>
    /// ゲームへ参加をキャンセル
    /// </summary>
    [PunRPC]
    protected virtual void OnCancel( int playerId ) {
        // 参加リストから外す
        RemoveEntryPlayer( playerId );
    }

    /// <summary>
    /// ゲームを参加表明
    /// </summary>
    [PunRPC]
    protected virtual void OnStartEntry( int playerId ) {
        // 参加リストに加える
        AddEntryPlayer( playerId );
    }

    /// <summary>
    /// ゲームを開始
    /// </summary>
    [PunRPC]
    protected virtual void OnStartGame( long startTimeBinary ) {
        // ゲームの開始イベントを発行
        try {
            // Subscriber exceptions are logged so that StartTime, consumption and StartPlay still
            // run.
            if ( onStartGame != null ) {
                onStartGame.OnNext( this );
            }
        }
        catch ( Exception e ) {
            Debug.LogException( e );
        }

        // 自分がすることがあるかどうか
        StartTime = DateTime.FromBinary( startTimeBinary );
        // StartTime is set before this check so every client stores it; only clients whose own
        // player is waiting continue.
        if ( !EntryPlayers.Any( x => x.photonView.isMine ) ) {
            return;
        }

        // 消費コントローラーがあったら消費
        if ( _consumeOnlyTaskController != null ) {
            // Consumption happens before StartPlay moves the player into the playing list.
            _consumeOnlyTaskController.Consume();
        }

        // すぐに開始
        StartPlay();
    }

    /// <summary>
    /// プレイを開始
    /// </summary>
    [PunRPC]
    protected virtual void OnStartPlay( int playerId ) {
        // 参加リストから削除する代わりにプレイ中リストに登録
        RemoveEntryPlayer( playerId );
        // Removing first means the player is in only one list at a time; before initialization,
        // the removal is queued instead.
        AddPlayingPlayer( playerId );
    }

    /// <summary>
    /// ゲームを終了
    /// </summary>
    [PunRPC]
    protected virtual void OnEndGame() {
        // ゲームの終了イベントを発行
        try {
            if ( onEndGame != null ) {
                onEndGame.OnNext( this );
            }
        }
        catch ( Exception e ) {
            Debug.LogException( e );
        }

        // プレイしていない
        if ( !PlayingPlayers.Any( x => x.photonView.isMine ) ) {
            return;
        }

        // 各終了時の処理
        EndPlay();
    }

    /// <summary>
    /// プレイを終了
    /// </summary>
    [PunRPC]
    protected virtual void OnEndPlay( int playerId ) {
        // プレイ中リストから外す
        RemovePlayingPlayer( playerId );
    }

    /// <summary>
    /// 生成されたときに呼ばれて、イベントを発行して初期化開始
    /// </summary>
    [PunRPC]
    protected virtual void OnSpawn( PhotonMessageInfo messageInfo ) {
        // Every client gets each OnSpawn, but only the master replies, to the requester alone, so
        // repeated requests each get a fresh snapshot.
        onSpawn.OnNext( messageInfo.sender );

        // マスターなら情報を送信
        if ( PhotonNetwork.isMasterClient ) {
            // Owner ids are used as the player ids that FindPlayer resolves on the receiving side;
            // the local playingPlayers shadows the field, hence this.playingPlayers.
            int[] waitingPlayers = entryPlayers.Select( x => x.photonView.ownerId ).ToArray();
            int[] playingPlayers = this.playingPlayers.Select( x => x.photonView.ownerId ).ToArray();
            _photonView.RPC( "OnInitialize", messageInfo.sender, waitingPlayers, playingPlayers, StartTime.ToBinary() );
        }
    }

    /// <summary>
    /// 初期化
    /// </summary>
    [PunRPC]
    protected virtual void OnInitialize( int[] waitingPlayerIds, int[] playingPlayerIds, long startTimeBinary ) {
        // Example: snapshot waiting [3, 5] with 5 queued for removal adds only 3, and a player 5
        // already added locally is removed too, clearing IsWaitingMyPlayer if it is this client's
        // own player.
        StartTime = DateTime.FromBinary( startTimeBinary );

        // タイミング悪く削除リクエストが来ていた場合は削除リクエストを見ながら削除していく
        if ( removeEntryPlayers != null ) {
            waitingPlayerIds = waitingPlayerIds.Where( x => !removeEntryPlayers.Contains( x ) ).ToArray();
            foreach ( var player in entryPlayers.Where( x => removeEntryPlayers.Contains( x.photonView.ownerId ) ).ToList() ) {
                if ( player.photonView.isMine ) {
                    IsWaitingMyPlayer = false;
                }
                entryPlayers.Remove( player );
            }
        }
        if ( removePlayingPlayers != null ) {
            playingPlayerIds = playingPlayerIds.Where( x => !removePlayingPlayers.Contains( x ) ).ToArray();
            foreach ( var player in playingPlayers.Where( x => removePlayingPlayers.Contains( x.photonView.ownerId ) ).ToList() ) {
                if ( player.photonView.isMine ) {
                    IsPlayingMyPlayer = false;
                }
                playingPlayers.Remove( player );
            }
        }

        // IDから実体に置き換え・自分が参加しているかどうかのチェック
        for ( int i = 0; i < waitingPlayerIds.Length; ++i ) {
            // AddEntryPlayer skips players that are already present.
            AddEntryPlayer( waitingPlayerIds[i] );
        }
        for ( int i = 0; i < playingPlayerIds.Length; ++i ) {
            AddPlayingPlayer( playingPlayerIds[i] );
        }

        // 初期化完了
        onInitialized.OnNext( Unit.Default );
        onInitialized.OnCompleted();
    }
}
