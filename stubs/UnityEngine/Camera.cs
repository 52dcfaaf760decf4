// Stand-in for the Unity engine: an orthographic Camera covering the whole Screen, with its
// screen, viewport and world conversions.
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    // Screen size in pixels; the host may change it.
    public static class Screen
    {
        public static int width { get; set; } = 640;

        public static int height { get; set; } = 960;
    }

    // Sees 2 * orthographicSize world units high and aspect times that wide, centred on it.
    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;

        public float aspect => Screen.width / (float)Screen.height;

        // From the screen point at the camera's depth, straight ahead along +z.
        public Ray ScreenPointToRay(Vector3 position) => new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0f)), new Vector3(0f, 0f, 1f));

        // x, y in pixels; z is the distance in front of the camera.
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 viewport = WorldToViewportPoint(position);
            return new Vector3(viewport.x * Screen.width, viewport.y * Screen.height, viewport.z);
        }

        // (0, 0) is the bottom left of the view, (1, 1) the top right; z is the distance from it.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            return new Vector3(
                (position.x - eye.x) / (2f * orthographicSize * aspect) + 0.5f,
                (position.y - eye.y) / (2f * orthographicSize) + 0.5f,
                position.z - eye.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector3 eye = transform.position;
            return new Vector3(
                eye.x + (position.x - 0.5f) * 2f * orthographicSize * aspect,
                eye.y + (position.y - 0.5f) * 2f * orthographicSize,
                eye.z + position.z);
        }
    }
}
