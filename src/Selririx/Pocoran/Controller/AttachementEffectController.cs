/*
 * Holds an effect renderer and an optional particle system, which stay hidden until Attach passes
 * this object to a manekin's attachment controller with a fixed id and fixed offsets.
 */
using UnityEngine;
using Selririx.Pocoran.Utils;
using Selririx.Framework;

namespace Selririx.Pocoran.Controller
{
    public class AttachementEffectController : CustomMonoBehaviour
    {

        [SerializeField]
        private Renderer attachementRenderer;
        public Renderer AttachmentRenderer => attachementRenderer;

        public bool Show 
        {
            get=> attachementRenderer.enabled;
            set=> attachementRenderer.enabled = value; 
        }

        [SerializeField]
        private ParticleSystem ps;
        [SerializeField]
        private Vector3 fixedAttachePoint = Vector3.zero;
        [SerializeField]
        private Vector3 fixedRotation = Vector3.zero;
        [SerializeField]
        private Vector3 fixedScale = Vector3.one;
        [SerializeField]
        private string attachmentId = "053_arm_item01";

        /// <summary>
        /// Starts hidden and stops the particles from playing on their own, so they play only
        /// through PlayParticle.
        /// </summary>
        private void Awake(){
            Show = false;
            if(ps != null){
                ps.playOnAwake = false;
            }
        }

        /// <summary>
        /// Shows the renderer one sorting order below the manekin's mesh, so it draws behind the
        /// mesh.
        /// </summary>
        public void Attach(ManekinController manekin,Vector3 scale){
           manekin.AttachmentController.Attach(attachmentId,gameObject,Vector3.zero, 0 ,scale,fixedAttachePoint,fixedRotation,fixedScale);
            Show = true;
            var order = manekin.MeshRenderer.sortingOrder;
            attachementRenderer.sortingOrder = order - 1;
        }

        public void PlayParticle(){
            if(ps!= null){
                ps.Play();
            }
        }
    }
}
