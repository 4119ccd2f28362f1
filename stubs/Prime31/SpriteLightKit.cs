// Stand-in for SpriteLightKit (Prime31: SpriteLightKit, SpriteLightKitImageEffect): holds what is set on it; no light is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace Prime31
{
    /// <summary>
    /// The empty body sets up no camera or light texture, unlike Prime31's SpriteLightKit, which
    /// renders lights with a second camera.
    /// </summary>
    public class SpriteLightKit : MonoBehaviour
    {
    }

    public class SpriteLightKitImageEffect : MonoBehaviour
    {
        public RawImage RenderImage { get; private set; }
        public RenderTexture RenderTexture { get; private set; }
        public bool IsRenderImageActived { get; private set; }

        public void CreateRenderTexture(RawImage image, int width, int height)
        {
            RenderImage = image;
            RenderTexture = new RenderTexture(width, height, 0);
            if (image != null) image.texture = RenderTexture;
        }

        public void ActiveRenderImage()
        {
            IsRenderImageActived = true;
            if (RenderImage != null) RenderImage.enabled = true;
        }
    }
}
