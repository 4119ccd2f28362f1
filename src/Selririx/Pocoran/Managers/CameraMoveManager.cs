/*
 * Drives the main camera's pan and zoom from mouse and touch input each frame, then keeps the view
 * inside a world-space min/max rectangle. A one-finger or mouse drag moves this object's
 * transform, while a pinch or the scroll wheel pushes a separate, heavily damped Rigidbody2D whose
 * x coordinate is the zoom level; UpdateOrthographicSize clamps that value and copies it into the
 * camera. Update first eases the camera toward a connected player. It then drops to Neutral
 * whenever the term callback, the popup cover, UI under the pointer, stopCameraMove or an active
 * focus extension blocks input. Start must run before Update or the public movement methods,
 * because it fills in the camera and rigidbodies they use.
 */
using UnityEngine;
using Selririx.Pocoran.Common;
using DG.Tweening;
using Com.LuisPedroFonseca.ProCamera2D;
using System;
using Selririx.Pocoran.Controllers;
using Selririx.Pocoran.Controllers.Common;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Utils;

namespace Selririx.Pocoran.Managers
{
    public class CameraMoveManager : Selririx.Framework.SingletonMonoBehaviour<CameraMoveManager>
    {
        /// <summary>
        /// Added to a player's position wherever the camera targets a player, so the view sits 2
        /// units above them.
        /// </summary>
        public static readonly Vector2 PlayerCameraOffset = new Vector2(0f, 2f);
        /// <summary>
        /// Seconds over which the follow progress runs from 0 to 1 after a new player is connected.
        /// </summary>
        private const float CONNECTED_PLAYER_FOCUS_TIME = 3.0f;
        /// <summary>
        /// Neutral until a press, DragStart until the pointer moves far enough, Dragging while
        /// panning, then DragEnd for one frame before returning to Neutral.
        /// </summary>
        enum DragStatus
        {
            Neutral,
            DragStart,
            Dragging,
            DragEnd
        }


        /// <summary>
        /// Optional gate checked every Update; when it is set and returns false, input is ignored
        /// and the drag is reset.
        /// </summary>
        public Func<bool> term;

        public bool stopCameraMove = false;
        public bool stopDrag = false;
        public bool stopPinch = false;

        /// <summary>
        /// Copied into minPosition/maxPosition only in Start and UpdateMinMax, so editing these
        /// fields afterwards does not change the clamping.
        /// </summary>
        public float minX, minY;
        public float maxX, maxY;

        /// <summary>
        /// Pan units per screen pixel, further scaled by the current zoom value; a 100 px drag at
        /// size 5 moves 100 * 0.001 * 5 = 0.5 units.
        /// </summary>
        private float speed = 0.001f;
        /// <summary>
        /// Fraction of the per-frame drag delta given to the rigidbody as velocity, so the pan
        /// keeps moving after release.
        /// </summary>
        private float rigidVelocityRate = 0.1f;
        /// <summary>
        /// A scroll amount both shifts the zoom body at once (sizeMoveSpeed) and adds velocity to
        /// it (sizeMoveSpeedRate).
        /// </summary>
        private float sizeMoveSpeed = 3f;
        private float sizeMoveSpeedRate = 12f;
        public float orthoSizeMin = 3.5f;
        public float orthoSizeMax = 15f;
        /// <summary>
        /// Converts a change in pinch finger distance, in pixels, into a scroll-wheel-like value.
        /// </summary>
        private float pinchConvertWheelRate = 0.002f;

        private Transform connectedPlayerTransform;
        public Transform ConnectedPlayerTransform
        {
            // Ignored while invalidChangeConnectedPlayer is set; otherwise it records the switch
            // time, which makes Update ease toward the new target instead of snapping.
            set
            {
                
                if (!invalidChangeConnectedPlayer)
                {
                    connectedPlayerTransform = value;
                    connectedPlayerTime = Time.realtimeSinceStartup;
                }
                
            }
            get { return connectedPlayerTransform; }
        }
        private float connectedPlayerTime = 0f;

        /// <summary>
        /// Lock on ConnectedPlayerTransform; FixPlayer and FixPostion clear it just long enough to
        /// assign, then set it to their enable flag.
        /// </summary>
        public bool invalidChangeConnectedPlayer;

        private Camera targetCamera;
        private DragStatus status = DragStatus.Neutral;
        private Vector3 prevPos;
        private Rigidbody2D rigidbody;
        Vector2 minPosition;
        Vector2 maxPosition;

        /// <summary>
        /// Its x coordinate is the zoom level; the huge drag set in Start damps any velocity added
        /// by scrolling almost immediately.
        /// </summary>
        Rigidbody2D sizeRigidbody;


        /// <summary>
        /// Orthographic size captured in Start, used by MoveOnTarget as the reference size for
        /// scaling offsets.
        /// </summary>
        float orthoSizeDef = 0.0f;
        /// <summary>
        /// Finger distance from the previous frame; 0 means the current pinch has not been measured
        /// yet.
        /// </summary>
        float prevPinchLength = 0f;
        /// <summary>
        /// True while two or more touches are down, which suppresses drag panning.
        /// </summary>
        bool dontMoveInPinch = false;

        public ProCamera2D proCamera2D;
        ProCamera2DPlayerExtension playerCamera;
        ProCamera2DFocusExtension focusCamera;

        /// <summary>
        /// Looks up or adds the component on demand, unlike the cached fields that Update uses
        /// directly.
        /// </summary>
        public ProCamera2D ProCamera2D
        {
            get
            {
                if (proCamera2D == null) proCamera2D = this.GetOrAddComponent<ProCamera2D>();
                return proCamera2D;
            }
        }
        public ProCamera2DPlayerExtension PlayerCamera
        {
            get
            {
                if (playerCamera == null) playerCamera = this.GetOrAddComponent<ProCamera2DPlayerExtension>();
                return playerCamera;
            }
        }
        public ProCamera2DFocusExtension FocusCamera
        {
            get
            {
                if (focusCamera == null) focusCamera = this.GetOrAddComponent<ProCamera2DFocusExtension>();
                return focusCamera;
            }
        }
        public T GetOrAddComponent<T>() where T : Component
        {
            T com = gameObject.GetComponent<T>();
            if (com == null)
            {
                Debug.Log("[PlayerBase] GetOrAddComponent created!!");
                com = gameObject.AddComponent<T>();
            }
            return com;
        }


        // Use this for initialization
        void Start()
        {
            // Camera.main is cached once here; every later step reads and moves this camera.
            targetCamera = Camera.main;

            rigidbody = this.GetOrAddComponent<Rigidbody2D>();
            proCamera2D = this.GetOrAddComponent<ProCamera2D>();
            playerCamera = this.GetOrAddComponent<ProCamera2DPlayerExtension>();
            focusCamera = GetOrAddComponent<ProCamera2DFocusExtension>();

            minPosition = new Vector2(minX, minY);
            maxPosition = new Vector2(maxX, maxY);

            // The zoom body starts at x = the current orthographic size with gravity off, so it
            // moves only when a scroll or pinch pushes it.
            GameObject rigidObj = new GameObject();
            rigidObj.name = "ForOrthographicSizeMove";
            rigidObj.transform.position = new Vector3(targetCamera.orthographicSize, 0, 0);
            sizeRigidbody = rigidObj.AddComponent<Rigidbody2D>();
            sizeRigidbody.gravityScale = 0;
            sizeRigidbody.mass = 1;
            sizeRigidbody.drag = 1000000;

            // If no PopupCover is found, Update ignores all input; EventInit searches again.
            cover = GameObject.FindObjectOfType<Selririx.Pocoran.Controllers.Common.PopupCover>();
            orthoSizeDef = targetCamera.orthographicSize;
            
            
        }


        /// <summary>
        /// タッチ操作の受付を初めからにする(ドラッグ・ピンチの途中状態を捨て、画面のカバーを探し直す)
        /// </summary>
        public void EventInit()
        {
            status = DragStatus.Neutral;
            prevPinchLength = 0f;
            dontMoveInPinch = false;
            cover = GameObject.FindObjectOfType<Selririx.Pocoran.Controllers.Common.PopupCover>();
        }

        /// <summary>
        /// Resyncs the zoom body with the camera after its size changed elsewhere; otherwise the
        /// next UpdateOrthographicSize would restore the old size.
        /// </summary>
        public void Refresh()
        {
            if (sizeRigidbody == null || targetCamera == null)
                return;

            sizeRigidbody.transform.position = new Vector3(targetCamera.orthographicSize, 0, 0);
        }





        PopupCover cover;


        // Update is called once per frame
        void Update()
        {
            // Following runs before every input gate, so the camera still tracks a connected
            // player while input is blocked.
            if (ConnectedPlayerTransform != null)
            {
                var pos = ConnectedPlayerTransform.position;
                var focusTarget = new Vector3(pos.x + PlayerCameraOffset.x, ConnectedPlayerTransform.position.y + PlayerCameraOffset.y, targetCamera.transform.position.z);
                // A time of 0 means the ease has finished or was never started, so the camera is
                // placed directly on the target.
                if (connectedPlayerTime == 0)
                {
                    //すぐに追従
                    targetCamera.transform.position = focusTarget;
                }
                else
                {
                    // Elapsed time divided by 3 s is eased, capped at 1, and used as the lerp
                    // factor from the current position; once it passes 0.9, the follow switches to
                    // the direct branch.
                    var time = Mathf.Min(EasingUtil.easeOutQuint((Time.realtimeSinceStartup - connectedPlayerTime) / CONNECTED_PLAYER_FOCUS_TIME, 0, 1, 1), 1.0f);
                    targetCamera.transform.position = Vector3.Lerp(targetCamera.transform.position, focusTarget, time);
                    if (time > 0.9f)
                    {
                        connectedPlayerTime = 0f;
                    }
                }
            }
            


            // Each early return below resets the drag but still clamps the view to the bounds.
            if (term != null && !term())
            {
                status = DragStatus.Neutral;
                CheckScreenEnd();
                return;
            }
            
            if (cover == null || cover.IsShow)
            {
                status = DragStatus.Neutral;
                CheckScreenEnd();
                return;
            }
            if (Input.GetMouseButtonUp(0) && UGUIUtil.IsPointerOverUIObject())
            {
                status = DragStatus.Neutral;
                CheckScreenEnd();

                return;
            }
            if (stopCameraMove)
            {
                if (playerCamera != null)
                {
                    playerCamera.Stop();
                }
                if (focusCamera != null)
                {
                    focusCamera.Stop();
                }

                status = DragStatus.Neutral;
                CheckScreenEnd();
                return;
            }

            // A press that starts over a UI-layer object does not begin a drag.
            bool flg = UGUIUtil.IsPointerOverUILayerObject();

            if (Input.GetMouseButtonDown(0))
            {
                if (flg)
                {
                    status = DragStatus.Neutral;
                    CheckScreenEnd();
                    return;
                }

            }

            // While the focus extension is focusing, only it moves the camera.
            if (focusCamera != null && focusCamera.isFocus)
            {
                focusCamera.ApplyInfluence();
                status = DragStatus.Neutral;
                CheckScreenEnd();
                return;
            }

            // A new press stops the player follow only if no drag was under way, and records the
            // drag origin.
            if (Input.GetMouseButtonDown(0))
            {
                DragStatus tmpStatus = status;

                status = DragStatus.DragStart;
                prevPos = Input.mousePosition;
                if (playerCamera != null)
                {
                    if (tmpStatus == DragStatus.Neutral)
                    {
                        playerCamera.Stop();
                    }
                    playerCamera.ApplyInfluence();
                }
                
            }
            if (Input.GetMouseButtonUp(0))
            {
                status = DragStatus.DragEnd;
            }

            if (!stopDrag)
            {
                Vector3 delta = Vector3.zero;
                switch (status)
                {
                    case DragStatus.DragStart:
                        delta = prevPos - Input.mousePosition;
                        var dragDelta = (Vector2)delta;
                        // A squared movement of 15 (about 3.9 px) must be reached before a press
                        // counts as a drag, so small taps never pan.
                        if (dragDelta.sqrMagnitude >= 15)
                        {
                            status = DragStatus.Dragging;
                        }
                        break;
                    case DragStatus.Dragging:
                        delta = prevPos - Input.mousePosition;

                        // The camera moves opposite to the pointer, scaled by zoom, so the scene
                        // tracks the finger at any size; the velocity gives inertia. Panning is
                        // skipped while pinching.
                        if (!dontMoveInPinch && Input.touchCount != 2)
                        {
                            playerCamera.Stop();
                            transform.position += delta * speed * sizeRigidbody.transform.position.x;
                            rigidbody.velocity = delta * rigidVelocityRate;
                        }
                        // prevPos advances even when panning is skipped, so the pan does not jump
                        // once the pinch ends.
                        prevPos = Input.mousePosition;
                        break;
                    case DragStatus.DragEnd:
                        status = DragStatus.Neutral;
                        break;
                    case DragStatus.Neutral:
                        break;
                }
            }

            if (!stopPinch)
            {
                //カメラズーム
                float scroll = Input.GetAxis("Mouse ScrollWheel");
                float currentLength = 0f;
                // The first frame of a pinch only records the distance. On later frames, fingers
                // going from 300 to 400 px apart give scroll = -(100) * 0.002 = -0.2, which
                // shrinks the size and zooms in.
                if (Input.touchCount >= 2)
                {
                    var t0 = Input.GetTouch(0);
                    var t1 = Input.GetTouch(1);

                    currentLength = Vector2.Distance(t0.position, t1.position);
                    if (prevPinchLength > 0f)
                    {
                        scroll = -(currentLength - prevPinchLength) * pinchConvertWheelRate;
                    }

                    // Stops drag inertia so the view does not slide during a pinch.
                    rigidbody.velocity = Vector3.zero;

                    dontMoveInPinch = true;
                }
                else
                {
                    // When a pinch drops to one finger, the drag origin restarts at that finger,
                    // so the next delta is measured from it.
                    if (dontMoveInPinch && Input.touchCount >= 1)
                    {
                        prevPos = Input.GetTouch(0).position;
                    }
                    dontMoveInPinch = false;
                }
                prevPinchLength = currentLength;
                if (scroll != 0)
                {
                    // A scroll of 0.1 moves the zoom body +0.3 at once and adds 1.2 to its
                    // velocity; a larger x means a larger orthographic size.
                    sizeRigidbody.transform.position += new Vector3(scroll * sizeMoveSpeed, 0, 0);
                    sizeRigidbody.velocity += new Vector2(scroll * sizeMoveSpeedRate, 0);
            }

                UpdateOrthographicSize();
            }


            CheckScreenEnd();
        }

        /// <summary>
        /// Converts the bounds to viewport space. If a bound lies inside the view, this transform
        /// shifts by the world gap so the view edge meets it. With minPosition.x = 0 and the left
        /// edge at -2, min.x &gt; 0 and diff = 2, so the view moves right by 2.
        /// </summary>
        private void CheckScreenEnd()
        {

            var min = (Vector2)targetCamera.WorldToViewportPoint(minPosition);
            var max = (Vector2)targetCamera.WorldToViewportPoint(maxPosition);

            var screenMin = targetCamera.ViewportToWorldPoint(Vector3.zero);
            var screenMax = targetCamera.ViewportToWorldPoint(Vector3.one);

            if (min.x > 0)
            {
                var diff = minPosition.x - screenMin.x;
                transform.position += new Vector3(diff, 0, 0);
            }
            if (max.x < 1)
            {
                var diff = screenMax.x - maxPosition.x;
                transform.position -= new Vector3(diff, 0, 0);
            }

            if (min.y > 0)
            {
                var diff = minPosition.y - screenMin.y;
                transform.position += new Vector3(0, diff, 0);
            }
            if (max.y < 1)
            {
                var diff = screenMax.y - maxPosition.y;
                transform.position -= new Vector3(0, diff, 0);
            }
        }

        /// <summary>
        /// Writes the clamped value back to the body so it cannot drift past the limits, then
        /// applies it to the camera.
        /// </summary>
        private void UpdateOrthographicSize()
        {
            var pos = sizeRigidbody.transform.position;
            float value = pos.x;

           value = Mathf.Max(orthoSizeMin, value);
           value = Mathf.Min(orthoSizeMax, value);
            sizeRigidbody.transform.position = new Vector3(value, 0, 0);
            targetCamera.orthographicSize = sizeRigidbody.transform.position.x;
        }

        /// <summary>
        /// 指定座標に移動
        /// 一定オブジェクトを追い続けるなどはしない
        /// </summary>
        public Tweener Move(Vector2 position, float duration = 1.0f)
        {
            // Keeps the camera's z and tweens only x and y with DOTween; the returned Tweener lets
            // callers chain or kill the move.
            var pos = targetCamera.transform.position;
            pos.x = position.x;
            pos.y = position.y;
            return targetCamera.transform.DOMove(pos, duration);
        }
        /// <summary>
        /// 指定ターゲットをカメラ位置に設定
        /// だいたいカメラのサイズから縮小率を計算し、取得したオフセットに反映する
        /// </summary>
        public void MoveOnTarget(Transform target, Vector2 offset, float duration = 1.0f)
        {
            //プレイヤーの追従からは外れる
            DistablePlocamera2DCustomExtension();

            //今のカメラ距離と最小距離とでビューサイズを割り出す
            var scale = (targetCamera.orthographicSize - orthoSizeMin) / (orthoSizeDef - orthoSizeMin);

            // The scale is 0 at the minimum size and 1 at the starting size; with min 3.5, default
            // 7.5 and current 5.5 it is 0.5, which halves the offset.
            offset *= scale;

            Move(new Vector2(target.position.x + offset.x, target.position.y + offset.y), duration);
        }
        public void MoveOnPlayer(Vector2 position, float duration = 1.0f)
        {
            Move(position + PlayerCameraOffset, duration);
        }

        /// <summary>
        /// Destroys both extensions; the cached fields then test as null in Update's checks, while
        /// the PlayerCamera and FocusCamera properties would add fresh ones.
        /// </summary>
        public void DistablePlocamera2DCustomExtension()
        {
            Destroy(focusCamera);
            Destroy(playerCamera);
        }

        public void SetPlayerCameraPosition(Vector3 position)
        {
            // Jumps instantly through ProCamera2D rather than tweening, applying the player
            // offset.
            ProCamera2D.MoveCameraInstantlyToPosition(position + (Vector3)PlayerCameraOffset);
        }

        /// <summary>
        /// Updates both the public fields and the cached vectors that CheckScreenEnd reads.
        /// </summary>
        public void UpdateMinMax(float minX, float minY, float maxX, float maxY)
        {
            this.minX = minX;
            this.minY = minY;
            this.maxX = maxX;
            this.maxY = maxY;

            minPosition = new Vector2(minX, minY);
            maxPosition = new Vector2(maxX, maxY);
        }
        /// <summary>
        /// プレイヤー座標に固定
        /// UIなどの表示、モードチェンジ
        /// </summary>
        public void FixPlayer(bool enable, OutingPlayerController player = null)
        {
            // Unlocks so the setter accepts the new target, then relocks when enabling so later
            // assignments are ignored; player must be non-null when enable is true.
            stopDrag = enable;
            invalidChangeConnectedPlayer = false;
            ConnectedPlayerTransform = enable == false ? null : player.manekinPlacementNode.transform;
            invalidChangeConnectedPlayer = enable;
        }
        /// <summary>
        /// 固定座標に固定
        /// UIなどの表示、モードチェンジ
        /// </summary>
        public void FixPostion(bool enable, Vector3 pos = default(Vector3), float duration = 0.5f)
        {
            // Always drops the connected player; when enabling, it also stops both extensions and
            // tweens to pos.
            stopDrag = enable;
            invalidChangeConnectedPlayer = false;
            ConnectedPlayerTransform = null;
            invalidChangeConnectedPlayer = enable;

            if (enable)
            {
                //プレイヤーの追従からは外れる
                if (playerCamera != null)
                {
                    playerCamera.Stop();
                }
                if (focusCamera != null)
                {
                    focusCamera.Stop();
                }

                Move(pos, duration);
            }
        }
        /// <summary>
        /// Only moves the zoom body; the camera picks up the clamped size on the next Update via
        /// UpdateOrthographicSize, which is skipped while stopPinch is set or input is blocked.
        /// </summary>
        public void Zoom(float orthographicSize)
        {
            float value = Mathf.Clamp(orthographicSize, orthoSizeMin, orthoSizeMax);

            var pos = sizeRigidbody.transform.position;
            sizeRigidbody.transform.position = new Vector2(value, pos.y);
        }
    }
}
