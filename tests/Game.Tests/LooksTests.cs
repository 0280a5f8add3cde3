/*
 * Checks screen fitting, UI margins, vertex colouring and animated UI effects. The G1 facts set a
 * screen size, build cameras or a level, and check camera rects, orthographic sizes and UI anchors
 * against ratio rules. The G2 facts build meshes with a RenderedObject and UI objects with
 * flicker, oscillate and reveal components, run frames, and check the resulting colours, alphas
 * and scales.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Game")]
public class LooksTests : GameTest
{
    /// <summary>
    /// Compares with Color's == and puts the actual channels in the failure message.
    /// </summary>
    static void Same(Color expected, Color actual) { Assert.True(expected == actual, actual.r + "," + actual.g + "," + actual.b + "," + actual.a); }

    [Fact]
    public void G1_ScreenFit()
    {
        EngineDriver.SetScreen(1080, 2400);
        GameObject go = Scenes.Make("Main Camera");
        Camera cam = go.AddComponent<Camera>();
        MainCam main = go.AddComponent<MainCam>();
        main.ghostCam = Scenes.Make("Ghost Camera", null, false, true).AddComponent<Camera>();
        main.ghostCam.rect = new Rect(0, 0.1f, 1, 0.8f);
        main.ppGhostShader = new Shader { name = "Hidden/Ghost" };
        go.AddComponent<CamResize>();
        Scenes.Activate(cam);
        // 2400:1080 is taller than 13:6: blinders keep 97.5% of the height, and the size grows to a 16:9 width.
        Assert.Equal(0.0125, cam.rect.y, 4);
        // The kept height is (13/6) ÷ (2400/1080) = 0.975, and the 0.025 left over is split into
        // 0.0125 above and below.
        Assert.Equal(0.975, cam.rect.height, 4);
        Assert.Equal(5 * (13 / 6f) / (16 / 9f), cam.orthographicSize, 4);
        alignQuadToCamera quad = Scenes.Make("Quad").AddComponent<alignQuadToCamera>();
        quad.cam = cam;
        quad.transform.rotation = Quaternion.Euler(60, 0, 0);
        Scenes.Activate(quad);
        Frames(1);
        // The checks use a 60° tilt about x; width comes out at 1.5 and height at 4 times the
        // orthographic size.
        Assert.Equal(cam.orthographicSize * 1.5, quad.transform.localScale.x, 3);
        Assert.Equal(cam.orthographicSize * 4, quad.transform.localScale.y, 3);
        // The private material is read by reflection to check that it samples the ghost camera's
        // render texture.
        Material mat = (Material)typeof(MainCam).GetField("mat", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
        Assert.Same(main.ghostCam.targetTexture, mat.properties["_GhostTex"]);
        // The ghost camera keeps its own rect; the resize does not touch it.
        Assert.Equal(0.1f, main.ghostCam.rect.y);
        Assert.Equal(DepthTextureMode.Depth, cam.depthTextureMode);
        ((Triggerable)main).Trigger(null);
        Frames(1);
        Assert.True(go.transform.localPosition != Vector3.zero);
        Frames(20);
        Assert.True(go.transform.localPosition == Vector3.zero);
    }

    [Fact]
    public void G1_CamResizeWideAndUnblindedScreens()
    {
        EngineDriver.SetScreen(1200, 1200);
        Camera wide = Scenes.MainCamera();
        wide.gameObject.AddComponent<CamResize>();
        // On a square screen the kept area is 0.75 wide, a 3:4 area, with a 0.125 blinder on each
        // side, and the size stays 5.
        Assert.Equal(0.125, wide.rect.x, 4);
        Assert.Equal(0.75, wide.rect.width, 4);
        Assert.Equal(5, wide.orthographicSize);

        // Without blinders the whole 2400:1080 ratio widens the size and the camera motion's zoom levels.
        EngineDriver.SetScreen(1080, 2400);
        GameObject go = Scenes.Make("Cam");
        Camera cam = go.AddComponent<Camera>();
        CameraMotion motion = Scenes.Make("Motion").AddComponent<CameraMotion>();
        motion.camSizes = new float[] { 4, 8 };
        CamResize resize = go.AddComponent<CamResize>();
        resize.addBlinders = false;
        resize.camMotionToUpdate = motion;
        Scenes.Activate(resize);
        Assert.Equal(1, cam.rect.height);
        // 5 × (2400/1080) ÷ (16/9) = 6.25, a factor of 1.25, which also turns the zoom levels 4
        // and 8 into 5 and 10.
        Assert.Equal(6.25, cam.orthographicSize, 4);
        Assert.Equal(5, motion.camSizes[0], 4);
        Assert.Equal(10, motion.camSizes[1], 4);
    }

    [Fact]
    public void G1_UiMarginsForTallAndTabletScreens()
    {
        EngineDriver.SetScreen(1080, 2700);
        Scenes.Build(0);
        Frames(1);
        RectTransform tip = (RectTransform)Scenes.ui.loadingTip.transform;
        // 0.0667 is half of 1 − (13/6) ÷ (2700/1080), the same 13:6 rule the camera uses.
        Assert.Equal(0.0667, tip.anchorMin.y, 4);
        Assert.Equal(0.9333, tip.anchorMax.y, 4);
        Assert.Equal(0.5, tip.anchorMin.x, 4);
        Assert.Equal(14, Scenes.ui.musicTexts[0].fontSize);

        // The engine is reset so the second build starts from scratch.
        EngineDriver.Reset(saveFolder);
        EngineDriver.SetScreen(1536, 1536);
        Scenes.Build(0);
        Frames(1);
        tip = (RectTransform)Scenes.ui.loadingTip.transform;
        // The square tablet screen gets the 3:4 side margins of 0.125 instead, and a smaller music
        // font.
        Assert.Equal(0.125, tip.anchorMin.x, 4);
        Assert.Equal(0.875, tip.anchorMax.x, 4);
        Assert.Equal(0.5, tip.anchorMin.y, 4);
        Assert.Equal(11, Scenes.ui.musicTexts[0].fontSize);
    }

    static Mesh Rendered(GameObject go, RenderedObject.RenderProfile profile, params Vector3[] normals)
    {
        // One vertex per normal; the positions do not matter, only the normals pick the colours.
        Mesh mesh = new Mesh { vertices = new Vector3[normals.Length], normals = normals };
        go.AddComponent<MeshFilter>().mesh = mesh;
        RenderedObject ro = go.AddComponent<RenderedObject>();
        ro.renderProfile = profile;
        Scenes.Activate(ro);
        return mesh;
    }

    static readonly Color red = new Color(1, 0, 0), green = new Color(0, 1, 0);

    [Fact]
    public void G2_Looks()
    {
        GameObject go = Scenes.Make("Block");
        // The profile's last three colours go with up, right and forward normals.
        Mesh mesh = Rendered(go, new RenderedObject.RenderProfile(Color.white, red, green, Color.blue), Vector3.up, Vector3.right, Vector3.forward, new Vector3(0.6f, 0.8f, 0));
        RenderedObject ro = go.GetComponent<RenderedObject>();
        Same(red, mesh.colors[0]);
        Same(green, mesh.colors[1]);
        Same(Color.blue, mesh.colors[2]);
        // Weights are squared normal components: y 0.8 gives 0.64 red and x 0.6 gives 0.36 green.
        Same(new Color(0.64f, 0.36f, 0), mesh.colors[3]);
        // The base colour multiplies the shading, so red at up becomes (0.5, 0, 0).
        ro.SetColor(new Color(0.5f, 0.5f, 0.5f));
        Same(new Color(0.5f, 0, 0), mesh.colors[0]);
        // New shading colours keep the base colour 0.5 and swap up to blue and forward to red.
        ro.SetShading(Color.blue, green, red);
        Same(new Color(0, 0, 0.5f), mesh.colors[0]);
        Same(new Color(0.5f, 0, 0), mesh.colors[2]);

        Image image = Scenes.Make("Act", null, true, true).AddComponent<Image>();
        UI_Flicker flicker = Scenes.Make("Flicker", null, false, true).AddComponent<UI_Flicker>();
        flicker.flickeringImage = image;
        flicker.alphaMinimum = 0.2f;
        flicker.alphaMaximum = 0.4f;
        CanvasGroup group = Scenes.Make("Group", null, true, true).AddComponent<CanvasGroup>();
        UI_Flicker_Group groupFlicker = group.gameObject.AddComponent<UI_Flicker_Group>();
        groupFlicker.flickeringGroup = group;
        groupFlicker.alphaMinimum = 0.2f;
        groupFlicker.alphaMaximum = 0.4f;
        UI_Oscillate oscillate = Scenes.Make("Oscillate", null, false, true).AddComponent<UI_Oscillate>();
        oscillate.oscillatingImage = (RectTransform)image.transform;
        oscillate.minimumDiameter = 2;
        oscillate.maximumDiameter = 3;
        Frames(2);
        Assert.InRange(image.color.a, 0.2f, 0.4f);
        Assert.Equal(0, image.color.r);
        Assert.InRange(group.alpha, 0.2f, 0.4f);
        // The oscillation scales x and y alike to a diameter between 2 and 3 and leaves z at 1.
        Vector3 scale = image.transform.localScale;
        Assert.InRange(scale.x, 2, 3);
        Assert.Equal(scale.x, scale.y);
        Assert.Equal(1, scale.z);
    }

    [Fact]
    public void G2_StrictShadingFollowsRotationAndMarksShadow()
    {
        GameObject go = Scenes.Make("Block");
        go.transform.rotation = Quaternion.Euler(0, 0, 90);
        // Turned a quarter about z, up faces the side and (0.8, 0.6, 0) faces mostly up.
        Mesh mesh = Rendered(go, new RenderedObject.RenderProfile(Color.white, red, green, Color.blue, true, true), Vector3.up, new Vector3(0.8f, 0.6f, 0));
        // Strict shading takes the main axis's colour whole: the 0.6 component still gives full
        // red, not 0.64, and alpha comes out 0.
        Same(new Color(0, 1, 0, 0), mesh.colors[0]);
        Same(new Color(1, 0, 0, 0), mesh.colors[1]);
        // The same colour again changes nothing, so the mesh is not rewritten.
        mesh.colors = new Color[2];
        go.GetComponent<RenderedObject>().SetColor(Color.white);
        Same(new Color(0, 0, 0, 0), mesh.colors[0]);
    }

    [Fact]
    public void G2_SkinnedObjectsSharingAMeshKeepTheirOwnColours()
    {
        Mesh shared = new Mesh { vertices = new Vector3[1], normals = new[] { Vector3.up } };
        SkinnedMeshRenderer[] skins = new SkinnedMeshRenderer[2];
        for (int i = 0; i < 2; i++)
        {
            GameObject go = Scenes.Make("Skinned");
            skins[i] = go.AddComponent<SkinnedMeshRenderer>();
            skins[i].sharedMesh = shared;
            RenderedObject ro = go.AddComponent<RenderedObject>();
            ro.renderProfile = new RenderedObject.RenderProfile(Color.white, i == 0 ? red : green, Color.white, Color.white);
            Scenes.Activate(ro);
        }
        // Each skinned renderer gets its own mesh with its own colours, while the shared mesh
        // keeps no colours.
        Same(red, skins[0].sharedMesh.colors[0]);
        Same(green, skins[1].sharedMesh.colors[0]);
        Assert.Empty(shared.colors);
    }

    [Fact]
    public void G2_RevealWaitsFadesFlickersAndFadesOut()
    {
        CanvasGroup group = Scenes.Make("Panel", null, true).AddComponent<CanvasGroup>();
        UI_RevealAfterSeconds reveal = group.gameObject.AddComponent<UI_RevealAfterSeconds>();
        reveal.waitingPeriodInSeconds = 1;
        reveal.minAlpha = 0.5f;
        Scenes.Activate(reveal);
        reveal.Reset();
        Frames(30);
        // With a 1 s wait, alpha is still 0 after 30 frames and about half after 15 more.
        Assert.Equal(0, group.alpha);
        Frames(15);
        Assert.InRange(group.alpha, 0.4f, 0.6f);
        Frames(30);
        float least = 1;
        for (int i = 0; i < 20; i++) { Frames(1); least = Mathf.Min(least, group.alpha); }
        // Once fully shown the panel flickers downward but never below minAlpha 0.5.
        Assert.InRange(least, 0.5f, 0.99f);
        float alpha = group.alpha;
        ((Triggerable)reveal).Trigger(null);
        Assert.False(reveal.GetIsFadingIn());
        Frames((int)(alpha * 15));
        // The fade out halves alpha in alpha × 15 frames, the same rate as the fade in, 0.5 in 15
        // frames.
        Assert.InRange(group.alpha, alpha / 2 - 0.05f, alpha / 2 + 0.05f);
        Frames(20);
        Assert.Equal(0, group.alpha);
        ((Triggerable)reveal).Trigger(null);
        Assert.True(reveal.GetIsFadingIn());
    }
}
