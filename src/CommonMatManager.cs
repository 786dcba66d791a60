using System.Collections.Generic;
using UnityEngine;

public class CommonMatManager : MonoBehaviour
{
    /// <summary>Shader colour property darkened by the light occlusion, and tinted by custom colours.</summary>
    public const string ColorProperty = "_Color";
    /// <summary>Shader property that scales the ambient light.</summary>
    public const string AmbientProperty = "_AmbientFactor";
    /// <summary>Shader gloss property set from a custom colour's G.</summary>
    public const string GlossProperty = "_Glossiness";

    /// <summary>Resources folder of the livery materials, each named as its livery.</summary>
    public string LiveriesPath = "Materials/";

    private readonly Dictionary<string, Material> liveries = new Dictionary<string, Material>();
    private readonly Dictionary<(Material, float, float, float, float), Material> colored = new Dictionary<(Material, float, float, float, float), Material>();
    private readonly Dictionary<(Material, float, float), Material> occluded = new Dictionary<(Material, float, float), Material>();

    private void Awake()
    {
        Useful.UseMatManager = this;
    }

    /// <summary>Text of the livery button: its 1-based number out of the count, "-" when not in the list.</summary>
    public static string GetLiveryName(int idxLivery, int numLiveries)
    {
        return (idxLivery < 0 ? "-" : (idxLivery + 1).ToString()) + "/" + numLiveries;
    }

    /// <summary>Darkens `occMat` from `sharedMat` by the light factor and sets its ambient factor (1 = not occluded).</summary>
    public static void SetMaterialOcclusion(Material occMat, Material sharedMat, float lightOcc, float ambientOcc)
    {
        Color c = sharedMat.GetColor(ColorProperty);
        occMat.SetColor(ColorProperty, new Color(c.r * lightOcc, c.g * lightOcc, c.b * lightOcc, c.a));
        occMat.SetFloat(AmbientProperty, ambientOcc);
    }

    /// <summary>The livery material named `nameLivery` (loaded once), or null if there is none.</summary>
    public Material GetLiveryMaterial(string nameLivery)
    {
        Material mat;
        if (!liveries.TryGetValue(nameLivery, out mat))
        {
            mat = Resources.Load<Material>(LiveriesPath + nameLivery);
            if (mat != null)
            {
                liveries[nameLivery] = mat;
            }
        }
        return mat;
    }

    /// <summary>A copy of `sharedMat` in the colour hsbg (hue, saturation, brightness, gloss; 0..1), made once.</summary>
    public Material GetColoredMaterial(Material sharedMat, float[] hsbg)
    {
        float gloss = hsbg.Length > 3 ? hsbg[3] : 0f;
        var key = (sharedMat, hsbg[0], hsbg[1], hsbg[2], gloss);
        Material mat;
        if (!colored.TryGetValue(key, out mat))
        {
            mat = new Material(sharedMat);
            // Same colour as the free-flight menu's preview.
            mat.SetColor(ColorProperty, Useful.HSLToRGB(hsbg[0], hsbg[1], hsbg[2]));
            mat.SetFloat(GlossProperty, gloss);
            colored[key] = mat;
        }
        return mat;
    }

    /// <summary>
    /// The common occluded variant of `sharedMat` for these factors; made when missing only if
    /// `canCreate`, else null.
    /// </summary>
    public Material GetOccludedMaterial(Material sharedMat, float lightOcc, float ambientOcc, bool canCreate)
    {
        // Rounded so that equal levels computed along different paths share one material.
        var key = (sharedMat, Mathf.Round(lightOcc * 1000f), Mathf.Round(ambientOcc * 1000f));
        Material mat;
        if (!occluded.TryGetValue(key, out mat) && canCreate)
        {
            mat = new Material(sharedMat);
            SetMaterialOcclusion(mat, sharedMat, lightOcc, ambientOcc);
            occluded[key] = mat;
        }
        return mat;
    }

    /// <summary>Destroys the colour and occlusion variants made during the mission; liveries are assets and stay.</summary>
    public void Clear()
    {
        foreach (Material mat in colored.Values)
        {
            Destroy(mat);
        }
        foreach (Material mat in occluded.Values)
        {
            Destroy(mat);
        }
        colored.Clear();
        occluded.Clear();
    }
}
