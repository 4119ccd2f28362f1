// Stand-in for Unity's Standard Assets (UnityStandardAssets.ImageEffects.Blur): a camera effect that holds its
// settings; nothing is rendered.
namespace UnityStandardAssets.ImageEffects
{
    [UnityEngine.RequireComponent(typeof(UnityEngine.Camera))]
    public class Blur : UnityEngine.MonoBehaviour
    {
    }
}
