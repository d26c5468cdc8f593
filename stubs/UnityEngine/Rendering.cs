// Stand-in for the Unity engine's renderers, Material, Shader, Texture and Camera: state holders (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		public static void WarmupAllShaders() { }
	}

	// Textures hold no pixels (nothing is drawn)
	public class Texture : Object { }

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) { }
	}

	public class Material : Object
	{
		public Vector2 mainTextureOffset;
	}

	// A renderer starts with one blank material, as the art would give it
	public class Renderer : Component
	{
		public bool enabled = true;
		public Material[] sharedMaterials = { new Material() };

		public Material sharedMaterial { get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; } }

		public Material[] materials
		{
			get { return (Material[])sharedMaterials.Clone(); }
			set { sharedMaterials = (Material[])value.Clone(); }
		}
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public bool updateWhenOffscreen;
	}

	public class TrailRenderer : Renderer
	{
		public float time = 5f, startWidth = 1f, endWidth = 1f;
	}

	public class Camera : Behaviour
	{
		static readonly List<Camera> _all = new List<Camera>();

		public float orthographicSize = 5f;

		public Camera() { _all.Add(this); }

		// The enabled camera on an active object tagged MainCamera
		public static Camera main
		{
			get
			{
				_all.RemoveAll(c => c == null);
				return _all.Find(c => c.enabled && c.gameObject.activeInHierarchy && c.gameObject.tag == "MainCamera");
			}
		}
	}
}
