using UnityEngine;


[ExecuteInEditMode]
public class RenderedObject : MonoBehaviour {

  [System.Serializable]
  public class RenderProfile {
    public Color color      = Color.white;
    public Color topColor   = Color.white;
    public Color sideColor  = Color.white;
    public Color forwardColor = Color.white;

    public bool receiveShadow;
    public bool isStrict;

    public RenderProfile(Color c, Color tc, Color sc, Color fc, bool rs = false, bool strict = false) {
      color = c;
      topColor = tc;
      sideColor = sc;
      forwardColor = fc;
      receiveShadow = rs;
      isStrict = strict;
    }
  }

  // Public variables
  public RenderProfile renderProfile;
  public bool verbose;

  // Used when optimizing the map, so as to prevent editing and
  // running the background class while rendering is being done.
  public static bool isOptimizing = false;
  // Private Variables
  Mesh _mesh;
  Color[] colors;
  Vector3[] normals;
  bool hasMeshFilter;


  void Awake() {
    if (isOptimizing)
      return;

    // While any assets with a MeshFilter
    //   should have an attached mesh, one will
    //   only only exist after the first frame,
    //   and so this ugly conditional is needed
    MeshFilter mf = transform.GetComponent<MeshFilter>();
    if (mf) {
      hasMeshFilter = true;
      // mf.mesh gives this object its own mesh instance, so writing vertex colours here affects
      // only this object; sharedMesh below is the asset shared by every user of it, so it is
      // swapped for a copy of this object's own.
      _mesh = mf.mesh;
    } else {
      SkinnedMeshRenderer smr = transform.GetComponent<SkinnedMeshRenderer>();
      if (smr) {
        hasMeshFilter = true;
        _mesh = smr.sharedMesh;
        if (_mesh)
          _mesh = smr.sharedMesh = Instantiate(_mesh);
      }
    }


    if (_mesh) {
      // One colour per vertex; SetVertices indexes normals by the same index, which assumes the
      // mesh has as many normals as vertices.
      colors = new Color[_mesh.vertices.Length];
      normals = _mesh.normals;

      // transform the normal vectors to global coords
      for (int j = 0; j < normals.Length; j++ ) {
        // Rotating into world space makes the shading follow the object's orientation; only
        // rotation is applied, so scale never affects the weights.
        normals[j] = transform.rotation * normals[j];
        // Squaring each component turns the unit normal into weights that sum to 1, e.g. (0.6,
        // 0.8, 0) becomes (0.36, 0.64, 0), so the non-strict blend mixes side and top in that
        // ratio.
        normals[j] = Vector3.Scale(normals[j], normals[j]);
        if (verbose)
          Debug.Log("Normal: " + normals[j] + ", " + normals[j].magnitude);
      }

      SetVertices();
    }
  }

  void SetVertices() {
    if (isOptimizing)
      return;

    // Meshes without read access cannot take vertex colours, so nothing is written for them.
    if (hasMeshFilter && _mesh.isReadable) {
      for (int i = 0; i < colors.Length; i++) {
        if (renderProfile.isStrict) {
          // The normals were already squared in Awake, so these are fourth powers; the ordering,
          // and so the chosen face, is the same as comparing the squares.
          float comp1 = normals[i].x * normals[i].x;
          float comp2 = normals[i].y * normals[i].y;
          float comp3 = normals[i].z * normals[i].z;

          // Ties fall through: equal x and y weights pick top or forward, never side.
          if (comp1 > comp2 && comp1 > comp3) { // side
            colors[i] = renderProfile.color * renderProfile.sideColor;
          } else if (comp2 > comp3) { // top
            colors[i] = renderProfile.color * renderProfile.topColor;
          } else { // forward
            colors[i] = renderProfile.color * renderProfile.forwardColor;
          }
          // Alpha 0 marks the vertex as receiving shadows, alpha 1 as not.
          colors[i].a = renderProfile.receiveShadow ? 0 : 1;

        } else {
          colors[i] = new Color((normals[i].x * renderProfile.sideColor.r + normals[i].y * renderProfile.topColor.r + normals[i].z * renderProfile.forwardColor.r) * renderProfile.color.r, //red channel
                                (normals[i].x * renderProfile.sideColor.g + normals[i].y * renderProfile.topColor.g + normals[i].z * renderProfile.forwardColor.g) * renderProfile.color.g, //green channel
                                (normals[i].x * renderProfile.sideColor.b + normals[i].y * renderProfile.topColor.b + normals[i].z * renderProfile.forwardColor.b) * renderProfile.color.b, //blue channel
                                renderProfile.receiveShadow ? 0 : 1); //alpha channel, alpha=1 means the object will not receive shadows.
        }
      }

      _mesh.colors = colors;
    }
  }

  // public functions to be used by unity events
  public void SetColor(Color c) {
    bool changed = renderProfile.color != c;

    renderProfile.color = c;

    if (changed)
      SetVertices();
  }

  public Color GetColor() {
    return renderProfile.color;
  }

  public void SetShading(Color top, Color side, Color forward) {
    bool changed = renderProfile.topColor != top || renderProfile.sideColor != side || renderProfile.forwardColor != forward;
    renderProfile.topColor = top;
    renderProfile.sideColor = side;

    renderProfile.forwardColor = forward;

    if (changed)
      SetVertices();
  }

  public void SetRenderProfile(RenderProfile rp) {
    bool changed = renderProfile.color != rp.color || renderProfile.topColor != rp.topColor || renderProfile.sideColor != rp.sideColor || renderProfile.forwardColor != rp.forwardColor
      || renderProfile.receiveShadow != rp.receiveShadow || renderProfile.isStrict != rp.isStrict;
    renderProfile = rp;

    if (changed)
      SetVertices();
  }
}
