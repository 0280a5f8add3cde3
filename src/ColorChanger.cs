/*
 * Tints its object's material toward grabColor while it is held and back to its own colour on
 * release, fading over fadeTime; a fade reversed midway turns back from where it is.
 */
using UnityEngine;

public class ColorChanger : MonoBehaviour
{
    private const string COLOR_PROPERTY = "_Color";

    public Color grabColor = Color.white;
    public float fadeTime = 0.25f;

    private Material material;
    private Color defaultColor;
    // 0 is the object's own colour, 1 the grab colour; direction is 1 while held, -1 otherwise.
    private float amount;
    private float direction = -1;

    void Awake()
    {
        material = GetComponent<Renderer>().material;
        defaultColor = material.GetColor(COLOR_PROPERTY);
    }

    void Update()
    {
        float next = Mathf.Clamp(amount + direction * Time.deltaTime / fadeTime, 0, 1);
        if (next != amount)
        {
            amount = next;
            material.SetColor(COLOR_PROPERTY, defaultColor + (grabColor - defaultColor) * amount);
        }
    }

    public void ChangeColorForward()
    {
        direction = 1;
    }

    public void ChangeColorBackward()
    {
        direction = -1;
    }
}
