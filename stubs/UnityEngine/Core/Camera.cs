// Stands in for the Unity engine's Camera: perspective projection from its transform, vertical field of
// view and the screen's aspect, with the engine's point conversions and rays; Camera.main is the first
// enabled camera on an active object tagged "MainCamera".
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_All = new List<Camera>();

        float m_Aspect = -1f;

        public float fieldOfView { get; set; } = 60f;

        public float nearClipPlane { get; set; } = 0.3f;

        public float farClipPlane { get; set; } = 1000f;

        public int cullingMask { get; set; } = -1;

        public float depth { get; set; }

        // The screen's aspect unless set.
        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : (float)Screen.width / Screen.height; }
            set { m_Aspect = value; }
        }

        int pixelWidth
        {
            get { return Screen.width; }
        }

        int pixelHeight
        {
            get { return Screen.height; }
        }

        public static Camera main
        {
            get
            {
                foreach (Camera cam in LiveCameras())
                {
                    if (cam.gameObject.CompareTag("MainCamera"))
                    {
                        return cam;
                    }
                }
                return null;
            }
        }

        internal static List<Camera> LiveCameras()
        {
            List<Camera> live = new List<Camera>();
            foreach (Camera cam in s_All)
            {
                if (!cam.m_Destroyed && cam.enabled && cam.gameObject.activeInHierarchy)
                {
                    live.Add(cam);
                }
            }
            return live;
        }

        internal override void OnComponentCreated()
        {
            base.OnComponentCreated();
            s_All.Add(this);
        }

        internal override void OnComponentDestroyed()
        {
            s_All.Remove(this);
            base.OnComponentDestroyed();
        }

        float TanHalfFov
        {
            get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }
        }

        // Viewport x, y in 0..1 and z the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tanHalf = TanHalfFov;
            float x = local.x / (local.z * tanHalf * aspect);
            float y = local.y / (local.z * tanHalf);
            return new Vector3((x + 1f) * 0.5f, (y + 1f) * 0.5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        // From the near plane through the point.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 dir = ViewDirection(position);
            Quaternion rot = transform.rotation;
            return new Ray(transform.position + rot * (dir * nearClipPlane), (rot * dir).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewport(position));
        }

        Vector3 ScreenToViewport(Vector3 position)
        {
            return new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
        }

        // Camera-space direction through a viewport point, with z = 1.
        Vector3 ViewDirection(Vector3 viewport)
        {
            float tanHalf = TanHalfFov;
            return new Vector3((viewport.x * 2f - 1f) * tanHalf * aspect, (viewport.y * 2f - 1f) * tanHalf, 1f);
        }
    }
}
