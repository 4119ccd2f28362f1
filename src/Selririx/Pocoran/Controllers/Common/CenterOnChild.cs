/*
 * Snaps a ScrollRect's content onto one of its active children after each drag. Awake forces
 * inertia on, deceleration to 1 and no elastic bounce, and runs a per-frame tween. The drag
 * handlers record start and end points, OnEndDrag picks a child by distance and drag direction,
 * and Move starts the tween through the shared target and status fields.
 */
using System;
using Selririx.Framework;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Selririx.Pocoran.Controllers.Common {
    /// <summary>.
    /// スクロール制御の拡張
    /// </summary>
    [RequireComponent(typeof(ScrollRect))]
    public class CenterOnChild : UIMonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {

        /// <summary>
        /// スクロール位置の取得
        /// </summary>
        public ScrollRect scrollRect { get; private set; }

        /// <summary>
        /// Drag speed above which OnDrag stops moving begin, so the swipe direction comes from the
        /// fast part of the drag.
        /// </summary>
        public float scrolledMagnitude = 100;

        /// <summary>
        /// With 30, a nearest child 20 units away is kept even when another child lies in the drag
        /// direction.
        /// </summary>
        public float threshold = 30;

        /// <summary>
        /// Lerp rate per second; at 10 and a 0.016 s frame, the content covers 16% of the remaining
        /// gap each frame.
        /// </summary>
        public float speed = 10;

        /// <summary>.
        /// 起動
        /// </summary>
        private void Awake() {
            this.scrollRect = this.GetComponent<ScrollRect>( );
            
            // These settings are reapplied every frame if something changes them. With
            // decelerationRate 1 the ScrollRect never slows its own velocity, which is why Move
            // zeroes it.
            this.UpdateAsObservable( )
                .Where( _ => !Setting( ) )
                .Subscribe( _ => {
                    this.scrollRect.inertia = true;
                    this.scrollRect.decelerationRate = 1f;
                    if( this.scrollRect.movementType == ScrollRect.MovementType.Elastic ) {
                        this.scrollRect.movementType = ScrollRect.MovementType.Clamped;
                    }
                } )
                .AddTo( this );

            // Eases the content toward target and, once within 10 units, sets it exactly and
            // clears status, which ends the tween.
            this.UpdateAsObservable( )
                .Where( _ => this.status && this.target != this.scrollRect.normalizedPosition )
                .Subscribe( _ => {
                    if( Vector2.Distance( this.scrollRect.content.anchoredPosition , this.target ) > 10.0f ) {
                        this.scrollRect.content.anchoredPosition = Vector2.Lerp( this.scrollRect.content.anchoredPosition , this.target , this.speed * Time.deltaTime );
                    }else {
                        this.scrollRect.content.anchoredPosition = this.target;
                        this.status = false;
                    }
                } )
                .AddTo( this );
        }

        /// <summary>
        /// True once inertia is on, deceleration is 1 and the movement type is not Elastic.
        /// </summary>
        private bool Setting() {
            return this.scrollRect.inertia
                && this.scrollRect.decelerationRate == 1f
                && !(this.scrollRect.movementType == ScrollRect.MovementType.Elastic);
        }

        /// <summary>
        /// begin and end are negated content positions, so they match the sign of the children's
        /// localPosition; target is the content anchoredPosition that Move aims for.
        /// </summary>
        Vector2 begin;
        Vector2 end;
        Vector2 target;
        bool status = false;

        public virtual void OnBeginDrag(PointerEventData eventData) {
            this.status = false;
            this.begin = this.scrollRect.content.anchoredPosition * -1;
        }

        public virtual void OnDrag(PointerEventData eventData) {
            if( this.scrollRect.velocity.magnitude <= this.scrolledMagnitude ) {
                this.begin = this.scrollRect.content.anchoredPosition * -1;
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData) {
            if( scrollRect.content == null || (!scrollRect.horizontal && !scrollRect.vertical)){
                return;
            }

            // With both axes enabled, children within 60 degrees of the drag count as ahead; with
            // one axis the angle must match exactly.
            float valid_angle = scrollRect.horizontal && scrollRect.vertical ? 60 : 0;

            this.end = this.scrollRect.content.anchoredPosition * -1;
            // Angle from end back to begin; a child whose vector to end has this same angle lies
            // further along the drag.
            var angle = this.GetAngle( this.end , this.begin );

            float min_distance  = -1;
            float dir_distance = -1;

            Vector2 min_dis_content = Vector2.zero;
            Vector2 dir_dis_content = Vector2.zero;

            foreach( RectTransform child in this.scrollRect.content ) {
                if( !child.gameObject.activeSelf ) {
                    continue;
                }

                Vector2 child_dict = child.localPosition;

                float distance = Vector2.Distance(child_dict, this.end);
                float childAngle = GetAngle(child_dict, this.end);

                if (min_distance < 0 || distance < min_distance) {
                    min_distance = distance;
                    min_dis_content = child_dict;
                }

                // Folds wrap-around, so 170 and -170 give 340, which becomes 20.
                float diff_angle = Mathf.Abs( childAngle - angle );
                if (diff_angle > 180){
                    diff_angle = 360 - diff_angle;
                }
                if (diff_angle <= valid_angle ){
                    if (dir_distance < 0 || distance < dir_distance) {
                        dir_distance = distance;
                        dir_dis_content = child_dict;
                    }
                }
            }

            if (dir_distance < 0 && min_distance < 0 ) {
                return;
            }
            // If no child lies ahead, the nearest child is used. Otherwise the directional child
            // wins, unless it is also the nearest or the nearest lies within threshold.
            if (dir_distance < 0) {
                Move(min_dis_content);
            } else {
                if( min_dis_content == dir_dis_content ){
                    Move(dir_dis_content);                
                }else {
                    if (min_distance > threshold) {
                        Move(dir_dis_content);
                    } else {
                        Move(min_dis_content);
                    }
                }
            }
        }

        public void Move(Vector2 target){
            this.scrollRect.velocity = Vector2.zero;
            this.target = -target;
            this.status = true;
        }

        float GetAngle(Vector2 p1, Vector2 p2) {
            float X = p2.x - p1.x;
            float Y = p2.y - p1.y;

            float Rad = Mathf.Atan2(Y, X);
            return Rad * Mathf.Rad2Deg;
        }
    }
}
