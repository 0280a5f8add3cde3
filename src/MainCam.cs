using UnityEngine;

public class MainCam : Shaker, Triggerable
{
    public Camera ghostCam;
    public Shader ppGhostShader;
    public float shakeTimer = 0.5f;
    public float shakeRadius = 0.1f;

    private RenderTexture rendText;
    private Material mat;

    void Start()
    {
        // The camera renders a depth texture, which the post-process shader can sample.
        GetComponent<Camera>().depthTextureMode = DepthTextureMode.Depth;

        if(ghostCam && ppGhostShader) {
            // Create texture and assign it to cameras
            int[] dims = CamResize.GetDesiredSize(ghostCam);
            // Sized from CamResize with a 24-bit depth buffer.
            rendText = new RenderTexture(dims[0], dims[1], 24);
            Rect savedRect = ghostCam.rect;
            ghostCam.targetTexture = rendText;
            // Setting targetTexture can reset the viewport rect, so it is saved first and put
            // back.
            ghostCam.rect = savedRect;

            // Set material shader
            mat = new Material(ppGhostShader);
        } 

        // Stored as the rest position the shake moves around.
        myPos = transform.localPosition;
    }

    void Update()
    {
        DoUpdate(gameObject, true);
    }

    // The texture and material made in Start go with the camera.
    void OnDestroy()
    {
        Destroy(rendText);
        Destroy(mat);
    }

    // Combine ppGhostShader with texture from ghost camera
    void OnRenderImage (RenderTexture source, RenderTexture destination) {
        // Without the ghost setup the frame is copied through unchanged.
        if(ghostCam == null || mat == null || ppGhostShader == null) {
            Graphics.Blit(source, destination);
            return;
        }
        mat.SetTexture("_GhostTex", rendText);
        Graphics.Blit(source, destination, mat);
    }

    // Triggering and untriggering only shake the camera
    void Triggerable.Trigger(GameObject triggeredBy) {
        StartShake(shakeTimer, shakeRadius);
    }
    void Triggerable.Untrigger(GameObject triggeredBy) {
        StartShake(shakeTimer, shakeRadius);
    }
}
