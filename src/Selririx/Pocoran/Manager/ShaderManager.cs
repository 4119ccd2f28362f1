/*
 * Returns a Shader chosen by the inspector-set shaderName: Spine_Skeleton gives the spineSkeleton
 * asset, and any other value gives null.
 */
using UnityEngine;

namespace Selririx.Pocoran.Manager
{
    public class ShaderManager : MonoBehaviour
    {
        public ShaderName shaderName;
        public Shader spineSkeleton;

        void Start()
        {
            
        }

        void Update()
        {
        
        }

        public Shader GetShader()
        {
            Shader targetShader = null;
            switch (shaderName)
            {
                case ShaderName.Spine_Skeleton:
                    targetShader = spineSkeleton;
                    break;
                default:
                    targetShader = null;
                    break;
            }

            return targetShader;
        }

        /// <summary>
        /// Spine_Skeleton is the only member, so only an integer cast can reach the default branch.
        /// </summary>
        public enum ShaderName
        {
            Spine_Skeleton,
        }
    }
}
