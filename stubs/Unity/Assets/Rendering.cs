// Stand-in for the Unity engine: Shader, Material (named properties kept in memory), Renderer and
// MeshRenderer (nothing is drawn; the host prints the screen).
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader here, and each call gives a separate object, while Unity
		/// returns null for a shader it can't find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader shader = new Shader();
			shader.name = name;
			return shader;
		}
	}

	public class Material : Object
	{
		Dictionary<string, float> floats = new Dictionary<string, float>();
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		// Instantiate copies a material member by member: a copy takes its own tables before writing.
		int tablesOwner;

		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : "";
			tablesOwner = GetInstanceID();
		}

		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			floats = new Dictionary<string, float>(source.floats);
			colors = new Dictionary<string, Color>(source.colors);
			textures = new Dictionary<string, Texture>(source.textures);
			tablesOwner = GetInstanceID();
		}

		void Own()
		{
			if (tablesOwner != GetInstanceID())
			{
				floats = new Dictionary<string, float>(floats);
				colors = new Dictionary<string, Color>(colors);
				textures = new Dictionary<string, Texture>(textures);
				tablesOwner = GetInstanceID();
			}
		}

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetFloat(string property, float value) { Own(); floats[property] = value; }
		public void SetColor(string property, Color value) { Own(); colors[property] = value; }
		public void SetTexture(string property, Texture value) { Own(); textures[property] = value; }

		public float GetFloat(string property)
		{
			float value;
			return floats.TryGetValue(property, out value) ? value : 0f;
		}

		public Color GetColor(string property)
		{
			Color value;
			return colors.TryGetValue(property, out value) ? value : Color.white;
		}

		public Texture GetTexture(string property)
		{
			Texture value;
			return textures.TryGetValue(property, out value) ? value : null;
		}
	}

	public class Renderer : Component
	{
		Material[] shared = new Material[0];
		// This renderer's id once `material` made it its own copies (as Unity does on first access);
		// a clone made by Instantiate keeps the original's id, so it makes copies of its own.
		int instancedFor;

		public bool enabled = true;
		public bool receiveShadows = true;
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

		public Material sharedMaterial
		{
			get { return shared.Length > 0 ? shared[0] : null; }
			set { shared = new Material[] { value }; instancedFor = 0; }
		}

		public Material[] sharedMaterials
		{
			get { return (Material[])shared.Clone(); }
			set { shared = value != null ? (Material[])value.Clone() : new Material[0]; instancedFor = 0; }
		}

		public Material material
		{
			get
			{
				Instance();
				return shared.Length > 0 ? shared[0] : null;
			}
			set
			{
				sharedMaterial = value;
				instancedFor = GetInstanceID();
			}
		}

		public Material[] materials
		{
			get
			{
				Instance();
				return (Material[])shared.Clone();
			}
			set
			{
				sharedMaterials = value;
				instancedFor = GetInstanceID();
			}
		}

		void Instance()
		{
			if (instancedFor == GetInstanceID())
			{
				return;
			}
			Material[] own = shared.Length == 0 ? new Material[] { new Material(Shader.Find("Standard")) } : new Material[shared.Length];
			for (int i = 0; i < shared.Length; i++)
			{
				if (shared[i] != null)
				{
					own[i] = new Material(shared[i]);
					own[i].name = shared[i].name + " (Instance)";
				}
			}
			shared = own;
			instancedFor = GetInstanceID();
		}
	}

	public class MeshRenderer : Renderer
	{
	}
}
