/*
 * Gets and sets a renderer's tint: a SpriteRenderer's color, otherwise its material's color, with
 * white assumed for a null renderer or material. The public methods read the current color first
 * so they can keep or reset its alpha.
 */
using UnityEngine;

namespace Selririx.Pocoran.Utils
{
	/// <summary>
	/// レンダラーの色の操作
	/// </summary>
	public static class RendererUtil
	{
		/// <summary>明るさを value (0..1) にする. 透明度はそのまま</summary>
		public static void SetColor(Renderer renderer, float value)
		{
			Color current = GetColor(renderer);
			SetColor(renderer, new Color(value, value, value, current.a));
		}

		/// <summary>色を元(白)に戻す. 透明度はそのまま</summary>
		public static void RestColor(Renderer renderer)
		{
			Color current = GetColor(renderer);
			SetColor(renderer, new Color(1f, 1f, 1f, current.a));
		}

		/// <summary>透明度を元(不透明)に戻す</summary>
		public static void ReSetAlpha(Renderer renderer)
		{
			Color current = GetColor(renderer);
			current.a = 1f;
			SetColor(renderer, current);
		}

		private static Color GetColor(Renderer renderer)
		{
			if (renderer == null) return Color.white;
			var sprite = renderer as SpriteRenderer;
			if (sprite != null) return sprite.color;
			// Reading renderer.material gives the renderer its own material instance, so tinting
			// one renderer leaves others that share the material unchanged.
			return renderer.material != null ? renderer.material.color : Color.white;
		}

		private static void SetColor(Renderer renderer, Color color)
		{
			if (renderer == null) return;
			var sprite = renderer as SpriteRenderer;
			if (sprite != null)
			{
				sprite.color = color;
			}
			else if (renderer.material != null)
			{
				renderer.material.color = color;
			}
		}
	}
}
