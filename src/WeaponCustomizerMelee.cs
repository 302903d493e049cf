/*
 * Swaps materials and particle colours on a melee weapon's mesh renderers, and can fade the weapon
 * by switching to one tinted tempMeshRenderer. ApplyDefaultMaterial records a default material and
 * colour, which ResetMaterials later restores. ChangeMaterials applies another material, with
 * black particles and shadows off when forced. SetVisibilityCoeff hides the main meshes and
 * particles below 1 and sets tempMeshRenderer's alpha to the coefficient. Awake caches the colour
 * property ID and the first renderer's shadow mode, which the other methods rely on.
 */
using UnityEngine;

public class WeaponCustomizerMelee : MonoBehaviour
{
    public MeshRenderer[] meshRenderers;
    public MeshRenderer tempMeshRenderer;
    public ParticleSystem[] psRenderers;
    [Space(10)]
    public bool changePsColor = true;
    public Color targetPsColor;
    private int colorId;

    private UnityEngine.Rendering.ShadowCastingMode initialShadowCasting;

    private Material defaultMaterial;
    private Color defaultColor;
    /// <summary>
    /// Starts green and later takes the default material's colour; SetVisibilityCoeff changes only
    /// its alpha.
    /// </summary>
    private Color tempColor = Color.green;

    private bool mainMeshHidden = false;

    void Awake()
    {
        colorId = Shader.PropertyToID("_Color");

        initialShadowCasting = meshRenderers[0].shadowCastingMode;
    }

    /// <summary>
    /// When forced, the particles turn black. Otherwise they take the material's _Color when it has
    /// one, or keep the previous targetPsColor.
    /// </summary>
    public void ChangeMaterials(Material _material, bool _forceDisableShadows)
    {
        if(_forceDisableShadows)
        {
            targetPsColor = Color.black;
        }
        else if (_material.HasProperty(colorId))
        {
           targetPsColor = _material.GetColor(colorId);
        }
        
        SetPsColor(targetPsColor);

        SetMeshMaterials(_material, _forceDisableShadows ? UnityEngine.Rendering.ShadowCastingMode.Off : initialShadowCasting);
    }

    public void SetVisibilityCoeff(float _coeff)
    {
        // Without tempMeshRenderer, no visibility change happens at all.
        if (tempMeshRenderer == null)
        {
            return;
        }

        // Values of 1 or more restore the main meshes only if they were hidden. Example: 0.3 hides
        // them, enables tempMeshRenderer and sets its alpha to 0.3.
        if (_coeff >= 1f)
        {
            if (mainMeshHidden)
            {
                for (int i = 0; i < meshRenderers.Length; i++)
                {
                    meshRenderers[i].enabled = true;
                }
                for (int i = 0; i < psRenderers.Length; i++)
                {
                    if (!psRenderers[i].gameObject.activeSelf)
                        psRenderers[i].gameObject.SetActive(true);
                }
                if (tempMeshRenderer != null)
                {
                    tempMeshRenderer.enabled = false;
                }
                mainMeshHidden = false;
            }
        }
        else
        {
            if (!mainMeshHidden)
            {
                for (int i = 0; i < meshRenderers.Length; i++)
                {
                    meshRenderers[i].enabled = false;
                }
                for (int i = 0; i < psRenderers.Length; i++)
                {
                    if (psRenderers[i].gameObject.activeSelf)
                        psRenderers[i].gameObject.SetActive(false);
                }
                if (tempMeshRenderer != null)
                {
                    tempMeshRenderer.enabled = true;
                }
                mainMeshHidden = true;
            }

            tempColor.a = _coeff;           
            // Setting the colour through .material gives the renderer its own material instance.
            tempMeshRenderer.material.color = tempColor;
            mainMeshHidden = true;
        }
    }

    public void ResetMaterials()
    {
        SetMeshMaterials(defaultMaterial, initialShadowCasting);
        SetPsColor(defaultColor);
    }

    public void ApplyDefaultMaterial(Material _material)
    {
        // A null argument only records the first renderer's current material as the default,
        // leaving defaultColor and the renderers as they are.
        if(_material == null)
        {
            defaultMaterial = meshRenderers[0].material;
            return;
        }

        defaultMaterial = _material;

        if (_material.HasProperty(colorId))
        {
            defaultColor = _material.GetColor(colorId);
            tempColor = defaultColor;
        }

        SetMeshMaterials(defaultMaterial, initialShadowCasting);
        SetPsColor(defaultColor);     
    }

    private void SetPsColor(Color _color)
    {
        int psCount = psRenderers.Length;
        // With no particle systems, or with changePsColor off, the method returns early and
        // tempMeshRenderer's colour is not set either.
        if (psCount <= 0 || !changePsColor)
        {
            return;
        }

        for (int i = 0; i < psCount; i++)
        {
            var main = psRenderers[i].main;
            main.startColor = _color;
        }

        if (tempMeshRenderer != null)
        {
            tempMeshRenderer.material.color = _color;
        }
    }

    private void SetMeshMaterials(Material _material, UnityEngine.Rendering.ShadowCastingMode shadowCastingMode)
    {
        for (int i = 0; i < meshRenderers.Length; i++)
        {
            // Every renderer gets the same material and shadow mode.
            meshRenderers[i].material = _material;
            meshRenderers[i].shadowCastingMode = shadowCastingMode;
        }
    }
}
