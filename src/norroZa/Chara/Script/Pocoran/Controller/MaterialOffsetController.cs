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
      Renderer component = base.GetComponent<Renderer>();
      if (component != null)
      {
        this.material = component.material;
      }
      Graphic component2 = base.GetComponent<Graphic>();
      if (component2 != null)
      {
        this.material = component2.material;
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
        textureOffset.x = Mathf.Repeat(textureOffset.x + Time.deltaTime * this.x, 1f);
        textureOffset.y = Mathf.Repeat(textureOffset.y + Time.deltaTime * this.y, 1f);
        this.material.SetTextureOffset(this.propertyName, textureOffset);
      }
    }

    private bool Check()
    {
      if (string.IsNullOrEmpty(this.propertyName) || this.material == null || !this.material.HasProperty(this.propertyName))
      {
        return false;
      }
      return true;
    }
  }
}
