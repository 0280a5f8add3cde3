/*
 * Renders a shadow cubemap from this object's camera for one WssLight and writes the light's
 * position, range and intensity-scaled colour into every listed material, one Vector4 component
 * per light slot chosen by index. Awake sizes a temporary cube render texture (512 when
 * GlobalController.performanceMode is set, otherwise 128) and records the light and shadow
 * casters' current state. Start pushes all values once. Update then compares against those records
 * every frame: it re-renders the cubemap only when the light or a caster moves or rotates, while
 * range and colour changes only rewrite vectors. Disabling the component writes a zero radius into
 * its slot.
 */
using UnityEngine;

public class LightCam : MonoBehaviour {

    public Material[] materials;
    /// <summary>
    /// Slot number, used both as the component of the shared Vector4s and as the suffix of the
    /// cubemap texture name; values outside 0–3 make the Vector4 indexer throw.
    /// </summary>
    public sbyte index;
    public WssLight light;
    public Transform[] shadowCasterTransforms;

    private Camera cam;
    private Cubemap cubemap;
    private Transform lightTransform;
    private RenderTexture renderTexture;
    private Vector3 prevLightPos;
    private float prevLightRange;
    private Color prevLightColor;
    private float prevLightIntensity;
    private Vector3[] prevShadowCasterPoses;
    private Vector3[] prevShadowCasterRots;
    
    private bool inited = false;

    private static int SMALL_CUBEMAP_SIZE = 128;
    private static int LARGE_CUBEMAP_SIZE = 512;

    private static string POS_X_NAME = "_LightPosX";
    private static string POS_Y_NAME = "_LightPosY";
    private static string POS_Z_NAME = "_LightPosZ";
    private static string CUBEMAP_TEX_NAME = "_ShadowCube";
    private static string SHADER_LIGHT_RADII_NAME = "_LightRadii";
    private static string COLOR_R_NAME = "_LightColorR";
    private static string COLOR_G_NAME = "_LightColorG";
    private static string COLOR_B_NAME = "_LightColorB";

    /// <summary>
    /// Static, so every LightCam writes into the same vectors: each light changes only its own
    /// component but sends the whole vector, carrying the other lights' values along. Colours start
    /// at white, so slots never written read as 1.
    /// </summary>
    private static Vector4 posX = Vector4.zero;
    private static Vector4 posY = Vector4.zero;
    private static Vector4 posZ = Vector4.zero;
    private static Vector4 lightRadii = Vector4.zero;
    private static Vector4 colorR = new Vector4(1, 1, 1, 1);
    private static Vector4 colorG = new Vector4(1, 1, 1, 1);
    private static Vector4 colorB = new Vector4(1, 1, 1, 1);

    void Awake() {
        cam = GetComponent<Camera>();
        cam.depthTextureMode = DepthTextureMode.Depth;

        RenderTextureDescriptor descriptor;
        if (GlobalController.performanceMode) {
            descriptor = new RenderTextureDescriptor(LARGE_CUBEMAP_SIZE, LARGE_CUBEMAP_SIZE, RenderTextureFormat.Default, 24);
        } else {
            descriptor = new RenderTextureDescriptor(SMALL_CUBEMAP_SIZE, SMALL_CUBEMAP_SIZE, RenderTextureFormat.Default, 24);
        }

        // Cube dimension is what lets RenderToCubemap fill all six faces of this texture. It is
        // asked for up front, as GetTemporary mostly hands out a texture already created, whose
        // dimension can no longer change.
        descriptor.dimension = UnityEngine.Rendering.TextureDimension.Cube;
        renderTexture = RenderTexture.GetTemporary(descriptor);
        renderTexture.hideFlags = HideFlags.HideAndDontSave;

        // Awake assumes light and shadowCasterTransforms are assigned; the records below are
        // compared against in Update.
        lightTransform = light.transform;

        prevLightPos = lightTransform.position;
        prevLightRange = light.range;
        prevLightColor = light.color;
        prevLightIntensity = light.intensity;
        prevShadowCasterPoses = new Vector3[shadowCasterTransforms.Length];
        prevShadowCasterRots = new Vector3[shadowCasterTransforms.Length];
        for (byte i = 0; i < shadowCasterTransforms.Length; i++) {
            prevShadowCasterPoses[i] = shadowCasterTransforms[i].position;
            prevShadowCasterRots[i] = shadowCasterTransforms[i].rotation.eulerAngles;
        }
    }

    void Start() {
        inited = true;
        // Update only reacts to changes, so the initial state has to be pushed here once.
        UpdateShadowPos();
        UpdateShadowMap();
        UpdateLightRange(light.range);
        UpdateLightColor();
    }

    void Update() {
        bool needsUpdate = false;

        if (prevLightPos != lightTransform.position) {
            needsUpdate = true;
            prevLightPos = lightTransform.position;
            UpdateShadowPos();
        }

        for (byte i = 0; i < shadowCasterTransforms.Length; i++) {
            // Rotation is compared as Euler angles, so a caster that only rotates also triggers a
            // new shadow render.
            if (prevShadowCasterPoses[i] != shadowCasterTransforms[i].position || prevShadowCasterRots[i] != shadowCasterTransforms[i].rotation.eulerAngles) {
                needsUpdate = true;
                prevShadowCasterPoses[i] = shadowCasterTransforms[i].position;
                prevShadowCasterRots[i] = shadowCasterTransforms[i].rotation.eulerAngles;
            }
        }

        // One render per frame however many casters moved in it.
        if (needsUpdate) {
            UpdateShadowMap();
        }

        // Range and colour changes rewrite shader vectors only and never re-render the cubemap.
        if (prevLightRange != light.range) {
            prevLightRange = light.range;
            UpdateLightRange(light.range);
        }

        if (light.color != prevLightColor || light.intensity != prevLightIntensity) {
            prevLightColor = light.color;
            prevLightIntensity = light.intensity;
            UpdateLightColor();
        }
    }

    void OnEnable() {
        UpdateLightRange(light.range);
    }

    void OnDisable() {
        UpdateLightRange(0.0f);
    }

    void OnDestroy() {
        // Returns the texture taken with GetTemporary in Awake.
        RenderTexture.ReleaseTemporary(renderTexture);
    }

    void UpdateShadowPos() {
        posX[index] = lightTransform.position.x;
        posY[index] = lightTransform.position.y;
        posZ[index] = lightTransform.position.z;
        for (byte i = 0; i < materials.Length; i++) {
            materials[i].SetVector(POS_X_NAME, posX);
            materials[i].SetVector(POS_Y_NAME, posY);
            materials[i].SetVector(POS_Z_NAME, posZ);
        }
    }

    void UpdateShadowMap() {
        cam.RenderToCubemap(renderTexture);
        for (byte i = 0; i < materials.Length; i++) {
            // The texture name includes the slot, e.g. index 2 gives "_ShadowCube2".
            materials[i].SetTexture(CUBEMAP_TEX_NAME + index, renderTexture);
        }
    }

    void UpdateLightRange(float range) {
        lightRadii[index] = range;
        for (byte i = 0; i < materials.Length; i++) {
            materials[i].SetVector(SHADER_LIGHT_RADII_NAME, lightRadii);
        }
    }
    
    void UpdateLightColor() {
        // Intensity is folded into the colour, e.g. colour (1, 0.5, 0) at intensity 2 stores 2, 1
        // and 0.
        colorR[index] = light.color.r * light.intensity;
        colorG[index] = light.color.g * light.intensity;
        colorB[index] = light.color.b * light.intensity;
        for (byte i = 0; i < materials.Length; i++) {
            materials[i].SetVector(COLOR_R_NAME, colorR);
            materials[i].SetVector(COLOR_G_NAME, colorG);
            materials[i].SetVector(COLOR_B_NAME, colorB);
        }
    }

    /// <summary>
    /// Renders and assigns the cubemap under the old slot's name with the light's range set to
    /// zero, zeroing the old slot's radius, then moves index by diff, writes position, range and
    /// colour into the new slot and renders again under its name with the range restored; e.g.
    /// index 1 with diff -1 ends in slot 0.
    /// </summary>
    public void UpdateIndex(sbyte diff) {
        float prevRange = light.range;
        light.SetRange(0.0f);
        UpdateLightRange(0.0f);
        UpdateShadowMap();
        index += diff;
        light.SetRange(prevRange);
        UpdateShadowPos();
        UpdateLightRange(prevRange);
        UpdateLightColor();
        UpdateShadowMap();
    }

}
