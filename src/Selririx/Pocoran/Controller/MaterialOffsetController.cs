/*
 * Scrolls a texture offset on the material of this object's Renderer or UI Graphic every frame,
 * moving x and y units per second and wrapping each coordinate into the range 0 to 1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
  public class MaterialOffsetController : MonoBehaviour
  {
    public Material material;

    public string propertyName;

    public float x;

    public float y;

    private void Start()
    {
      Renderer targetRenderer = base.GetComponent<Renderer>();
      if (targetRenderer != null)
      {
        this.material = targetRenderer.material;
      }
      // Checked after the Renderer, so a Graphic's material replaces the Renderer's when both
      // exist.
      Graphic targetGraphic = base.GetComponent<Graphic>();
      if (targetGraphic != null)
      {
        this.material = targetGraphic.material;
      }
      if (this.material.HasProperty(this.propertyName))
      {
        Debug.Log("nameOK");
      }
    }

    private void Update()
    {
      this.Execute();
    }

    private void Execute()
    {
      if (this.Check())
      {
        Vector2 textureOffset = this.material.GetTextureOffset(this.propertyName);
        // Mathf.Repeat wraps the value, e.g. 0.95 plus a step of 0.1 gives 0.05 instead of 1.05.
        textureOffset.x = Mathf.Repeat(textureOffset.x + Time.deltaTime * this.x, 1f);
        textureOffset.y = Mathf.Repeat(textureOffset.y + Time.deltaTime * this.y, 1f);
        this.material.SetTextureOffset(this.propertyName, textureOffset);
      }
    }

    private bool Check()
    {
      // Runs every frame, so an empty property name, a missing material or a property the shader
      // lacks skips the scroll instead of throwing.
      if (string.IsNullOrEmpty(this.propertyName) || this.material == null || !this.material.HasProperty(this.propertyName))
      {
        return false;
      }
      return true;
    }
  }
}
