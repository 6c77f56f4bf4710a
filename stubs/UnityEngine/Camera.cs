// Stand-in for Unity's Camera (see README): a perspective or orthographic projection over Screen, nothing rendered.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2
	}

	public enum DepthTextureMode
	{
		None = 0,
		Depth = 1
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public int cullingMask = -1;
		public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
		public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
		public RenderTexture targetTexture;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public bool useOcclusionCulling = true;
		public DepthTextureMode depthTextureMode;
		bool aspectSet;
		float aspectValue;

		public static Camera main
		{
			get
			{
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.enabled && c.gameObject.activeInHierarchy && c.tag == "MainCamera") return c;
				return null;
			}
		}

		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (Camera c in FindObjectsOfType<Camera>())
					if (c.enabled && c.gameObject.activeInHierarchy) list.Add(c);
				return list.ToArray();
			}
		}

		public bool isOrthoGraphic
		{
			get { return orthographic; }
			set { orthographic = value; }
		}

		public float aspect
		{
			get { return aspectSet ? aspectValue : (float)pixelWidth / Math.Max(1, pixelHeight); }
			set { aspectSet = true; aspectValue = value; }
		}

		float fullWidth
		{
			get { return targetTexture != null ? targetTexture.width : Screen.width; }
		}

		float fullHeight
		{
			get { return targetTexture != null ? targetTexture.height : Screen.height; }
		}

		public int pixelWidth
		{
			get { return (int)(rect.width * fullWidth); }
		}

		public int pixelHeight
		{
			get { return (int)(rect.height * fullHeight); }
		}

		float HalfHeightAt(float z)
		{
			return orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Math.PI / 360.0) * z;
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float halfHeight = HalfHeightAt(local.z);
			if (Math.Abs(halfHeight) < 1e-6f) halfHeight = 1e-6f;
			return new Vector3(local.x / (halfHeight * aspect) * 0.5f + 0.5f, local.y / halfHeight * 0.5f + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = HalfHeightAt(position.z);
			Vector3 local = new Vector3((position.x - 0.5f) * 2f * halfHeight * aspect, (position.y - 0.5f) * 2f * halfHeight, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			return new Vector3(rect.x * fullWidth + v.x * pixelWidth, rect.y * fullHeight + v.y * pixelHeight, v.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float x = (position.x - rect.x * fullWidth) / Math.Max(1, pixelWidth);
			float y = (position.y - rect.y * fullHeight) / Math.Max(1, pixelHeight);
			Vector3 origin = ViewportToWorldPoint(new Vector3(x, y, nearClipPlane));
			Vector3 direction = orthographic ? transform.rotation * Vector3.forward : ViewportToWorldPoint(new Vector3(x, y, 1f)) - transform.position;
			return new Ray(origin, direction.normalized);
		}

		/// <summary>
		/// Empty here, as is RenderWithShader: nothing is set or drawn, while Unity renders the
		/// camera's view with the given shader.
		/// </summary>
		public void SetReplacementShader(Shader shader, string replacementTag)
		{
		}

		public void RenderWithShader(Shader shader, string replacementTag)
		{
		}
	}
}
