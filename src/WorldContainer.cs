using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Container space is the world as authored, with the container at zero. FollowCams moves this
/// transform (it is one of its RepositionObjects) when it shifts the world back towards the camera,
/// so the container's position is the current origin: world = container + Origin. The container
/// is not rotated or scaled.
/// </summary>
public class WorldContainer : MonoBehaviour
{
    /// <summary>Island 0 is the home island.</summary>
    public IslandGrid[] Islands;
    public Airport[] Airports;
    /// <summary>Sea surface height in container space.</summary>
    [Space(5)]
    public float WaterLevel = 0f;
    /// <summary>
    /// Billboard material for the signal lights mesh. Per light, 4 vertices at its container
    /// position; uv the quad corner (0..1), uv2 the corner offset already scaled by the light's
    /// size, colors the front colour, uv3/uv4 the back colour (r,g / b,a).
    /// </summary>
    [Space(5)]
    public Material SignalLightsMaterial;

    private bool terrainBump;
    private int terrainNumSplats = 3;
    private int crtSeason;

    private readonly List<Vector3> lightPositions = new List<Vector3>();
    private readonly List<float> lightSizes = new List<float>();
    private readonly List<Color> lightColors = new List<Color>();
    private readonly List<Color> lightBackColors = new List<Color>();
    private MeshFilter lightsMeshFilter;
    private MeshRenderer lightsRenderer;

    public Vector3 Origin
    {
        get { return transform.position; }
    }

    public Vector4 Origin4
    {
        get
        {
            Vector3 o = transform.position;
            return new Vector4(o.x, o.y, o.z, 0f);
        }
    }

    public float OriginY
    {
        get { return transform.position.y; }
    }

    private void Awake()
    {
        Useful.UseWorldContainer = this;
    }

    public Vector3 ConvertToWorldCont(Vector3 worldPos)
    {
        return worldPos - Origin;
    }

    public Vector3 ConvertToWorldSpace(Vector3 containerPos)
    {
        return containerPos + Origin;
    }

    /// <summary>World-space height of the water surface; the sea is flat, so it is the same everywhere.</summary>
    public float GetWaterY(Vector3 worldPos)
    {
        return OriginY + WaterLevel;
    }

    /// <summary>Queues a light (container-space position) for the lights mesh built at mission start.</summary>
    public void AddSignalLight(Vector3 containerPos, float size, Color color, Color backColor)
    {
        lightPositions.Add(containerPos);
        lightSizes.Add(size);
        lightColors.Add(color);
        lightBackColors.Add(backColor);
    }

    /// <summary>
    /// Per-mission set-up: island exclusion zones and seasonal terrain materials, then the signal
    /// lights (airports add theirs under low lighting, structures have added theirs while the
    /// mission objects were made).
    /// </summary>
    public void InitItemsOnMissionStart(TimeWeatherManager.Season season)
    {
        crtSeason = (int)season;
        foreach (IslandGrid island in Islands)
        {
            island.InitOnMissionStart();
            island.SetMaterialsQuality(terrainBump, terrainNumSplats, crtSeason);
        }
        if (Useful.UseTimeWeatherMng.LowLighting)
        {
            foreach (Airport airport in Airports)
            {
                airport.RefreshLights(this);
            }
        }
        BuildSignalLights();
    }

    public void SetIslandsMaterialsQuality(bool bump, int numSplats)
    {
        terrainBump = bump;
        terrainNumSplats = numSplats;
        foreach (IslandGrid island in Islands)
        {
            island.SetMaterialsQuality(bump, numSplats, crtSeason);
        }
    }

    /// <summary>Turns the queued lights into one mesh under the container, and empties the queue.</summary>
    private void BuildSignalLights()
    {
        if (lightsMeshFilter == null)
        {
            var go = new GameObject("SignalLights");
            go.transform.parent = transform;
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            lightsMeshFilter = go.AddComponent<MeshFilter>();
            lightsRenderer = go.AddComponent<MeshRenderer>();
            lightsRenderer.sharedMaterial = SignalLightsMaterial;
            lightsMeshFilter.mesh = new Mesh();
        }

        int n = lightPositions.Count;
        Mesh mesh = lightsMeshFilter.sharedMesh;
        mesh.Clear();
        lightsRenderer.enabled = n > 0;
        if (n > 0)
        {
            var verts = new Vector3[n * 4];
            var uv = new Vector2[n * 4];
            var offsets = new Vector2[n * 4];
            var colors = new Color[n * 4];
            var back01 = new Vector2[n * 4];
            var back23 = new Vector2[n * 4];
            var tris = new int[n * 6];
            Vector3 min = lightPositions[0];
            Vector3 max = min;
            float maxSize = 0f;
            for (int i = 0; i < n; i++)
            {
                Vector3 pos = lightPositions[i];
                float half = lightSizes[i] * 0.5f;
                Color back = lightBackColors[i];
                for (int c = 0; c < 4; c++)
                {
                    int v = i * 4 + c;
                    // Corners 0..3: (0,0) (1,0) (1,1) (0,1)
                    float cx = (c == 1 || c == 2) ? 1f : 0f;
                    float cy = (c >= 2) ? 1f : 0f;
                    verts[v] = pos;
                    uv[v] = new Vector2(cx, cy);
                    offsets[v] = new Vector2((cx * 2f - 1f) * half, (cy * 2f - 1f) * half);
                    colors[v] = lightColors[i];
                    back01[v] = new Vector2(back.r, back.g);
                    back23[v] = new Vector2(back.b, back.a);
                }
                int t = i * 6;
                int b = i * 4;
                tris[t] = b;
                tris[t + 1] = b + 2;
                tris[t + 2] = b + 1;
                tris[t + 3] = b;
                tris[t + 4] = b + 3;
                tris[t + 5] = b + 2;
                min = Vector3.Min(min, pos);
                max = Vector3.Max(max, pos);
                maxSize = Mathf.Max(maxSize, lightSizes[i]);
            }
            mesh.vertices = verts;
            mesh.uv = uv;
            mesh.uv2 = offsets;
            mesh.uv3 = back01;
            mesh.uv4 = back23;
            mesh.colors = colors;
            mesh.triangles = tris;
            // The shader spreads the quads around their points, so the bounds include the sizes.
            mesh.bounds = new Bounds((min + max) * 0.5f, max - min + Vector3.one * maxSize);
        }

        lightPositions.Clear();
        lightSizes.Clear();
        lightColors.Clear();
        lightBackColors.Clear();
    }
}
