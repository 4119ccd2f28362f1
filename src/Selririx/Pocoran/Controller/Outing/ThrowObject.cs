/*
 * Holds a thrown object's isometric rigidbody, together with the force, throw time and flight time
 * that callers set, and spins its sprite while it flies. RotateObject starts an endless DOTween
 * local rotation of rotTo every rotDuration seconds. StopObject kills that tween, so it must come
 * after RotateObject.
 */
using Selririx.Framework;
using UnityEngine;
using DG.Tweening;

namespace Selririx.Pocoran.Controller.Outing
{

    public class ThrowObject : CustomMonoBehaviour
    {
        [SerializeField]
        private RigidbodyIsometoric rigidbodyIsometoric;

        [SerializeField]
        private Transform sprite;
        
        [SerializeField]
        private Vector3 rotTo = new Vector3(0, 0 ,360);
        
        [SerializeField]
        private float rotDuration = 2f;

        [SerializeField]
        private Ease rotEase = Ease.Linear;

        private Vector2 throwForce;

        private float throwTime;

        private float flightTime;

        private Tweener rotTween;


        public RigidbodyIsometoric RigidbodyIsometoric { get { return this.rigidbodyIsometoric; } }

        public Vector2 ThrowForce
        {
            get { return this.throwForce; }
            set { this.throwForce = value; }
        }

        public float ThrowTime
        {
            get { return this.throwTime; }
            set { this.throwTime = value; }
        }

        public float FlightTime
        {
            get { return this.flightTime; }
            set { this.flightTime = value; }
        }
        public void RotateObject()
        {
            // FastBeyond360 makes the default (0,0,360) a full turn rather than none. SetLoops(-1)
            // repeats it until killed, which with the defaults is one turn every 2 seconds.
            rotTween = sprite.DOLocalRotate(rotTo, rotDuration, RotateMode.FastBeyond360).SetEase(rotEase).SetLoops(-1);
        }

        public void StopObject()
        {
            // Passing false stops the spin where it is instead of jumping to the end rotation.
            rotTween.Kill(false);
        }
    }
}
