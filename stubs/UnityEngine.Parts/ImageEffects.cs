// Stand-in for Unity's Standard Assets (UnityStandardAssets.ImageEffects.Blur): a camera effect that holds its
// settings; nothing is rendered.
namespace UnityStandardAssets.ImageEffects
{
    [UnityEngine.RequireComponent(typeof(UnityEngine.Camera))]
    public class Blur : UnityEngine.MonoBehaviour
    {
        public int iterations = 3;
        public float blurSpread = 0.6f;
        public UnityEngine.Shader blurShader;
    }
}
