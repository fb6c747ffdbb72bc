/*
 * Draws a clickable bar-chart box as two quads: a black outer quad sized ChartWidth by ChartHeight
 * and a white inner quad inset by a border radius, which gets a random palette colour.
 * UpdateImageTo moves the box, builds the quads, stores their renderers and centres both labels
 * across the width. Clicks are tested against a rect whose lower-left corner is the transform
 * position. Releasing a touch sets InputManager.swallowInput and then runs action.
 */
using UnityEngine;

public class BarGraphBox : Touchable {


    public System.Action action;
    /// <summary>
    /// Components are written on a 0–255 scale and divided by 255 when applied, so 225 becomes
    /// about 0.88.
    /// </summary>
    static Color[] colors = new Color[] {
        new Color(225f, 108f, 127f),
        new Color(249f, 110f, 253f),
        new Color(173f, 111f, 255f),
        new Color(112f, 122f, 255f),
        new Color(112f, 219f, 255f),
        new Color(155f, 206f, 84f),
        new Color(254f, 186f, 111f),
    };
    public Renderer colorableRenderer;
    public Renderer outlineRenderer;
    public float chartWidth = 0.2f;
    public TextMesh text;
    public TextMesh dateText;
    public float boxHeight;

    public Material whiteMaterial;
    public Material blackMaterial;

    public void SetHighlightColor(Color c) {
        outlineRenderer.material.color = c;
    }

    public GameObject UpdateImageTo(Vector3 pos, float boxBorderRadius) {
        float chartWidth = ChartWidth();
        float chartHeight = ChartHeight();
        Rect rect = new Rect(0, 0, chartWidth, chartHeight);
        transform.position = pos;
        GameObject background = HighlightableQuad(rect, boxBorderRadius, name + "Q", transform);
        colorableRenderer = background.GetComponent<Renderer>();
        // The outer quad is the inner quad's parent, so its renderer is the one SetHighlightColor
        // tints.
        outlineRenderer = background.transform.parent.GetComponent<Renderer>();
        Color c = colors[Random.Range(0, colors.Length)];
        colorableRenderer.material.color = new Color(c.r / 255f, c.g / 255f, c.b / 255f);

        background.transform.parent.position = pos;
        Vector3 tPos = text.transform.localPosition;
        tPos.x = chartWidth / 2f;
        text.transform.localPosition = tPos;
        tPos = dateText.transform.localPosition;
        tPos.x = chartWidth / 2f;
        dateText.transform.localPosition = tPos;
        return background;
    }
    
    /// <summary>
    /// The inner quad is inset by radius on every side, shifted to z = -radius and parented under
    /// the outer quad; the inner quad is returned. For a 0.2 by 1 rect with radius 0.05 it spans
    /// (0.05, 0.05) to (0.15, 0.95).
    /// </summary>
    public GameObject HighlightableQuad(Rect r, float radius = 0.1f, string name = "Quad", Transform parent = null) {
        GameObject quad = Util.MakeGameObject(
            new Vector3(r.xMax, r.yMax, 0f),
            new Vector3(r.xMax, r.yMin, 0f),
            new Vector3(r.xMin, r.yMax, 0f),
            new Vector3(r.xMin, r.yMin, 0f),
            name, parent, blackMaterial);

        GameObject quad2 = Util.MakeGameObject(
            new Vector3(r.xMax - radius, r.yMax - radius, -radius),
            new Vector3(r.xMax - radius, r.yMin + radius, -radius),
            new Vector3(r.xMin + radius, r.yMax - radius, -radius),
            new Vector3(r.xMin + radius, r.yMin + radius, -radius),
            name, quad.transform, whiteMaterial);

        return quad2;
    }

    /// <summary>
    /// Layout and hit-testing both go through these virtual sizes, so an override changes both
    /// together.
    /// </summary>
    public virtual float ChartHeight() {
        return boxHeight;
    }
    public override bool clickedAtPoint(Vector3 p) {
        float width = ChartWidth();
        float height = ChartHeight();
        Rect meterRect = new Rect(transform.position.x, transform.position.y, width, height);
        return meterRect.Contains(p);
    }

    public virtual float ChartWidth() {
        return chartWidth;
    }

    /// <summary>
    /// Editor outline drawn at a fixed width of 4.65 and boxHeight, anchored like the click rect.
    /// </summary>
    protected void OnDrawGizmos() {
        Gizmos.color = Color.blue;
        float width = 4.65f;
        float height = boxHeight;
        Rect meterRect = new Rect(0, 0, width, height);
        Gizmos.DrawWireCube(meterRect.center + new Vector2(transform.position.x, transform.position.y), new Vector3(meterRect.width, meterRect.height, 1));
    }

    /// <summary>
    /// action must be assigned before a touch ends, or Invoke throws.
    /// </summary>
    public override void EndTouch(float duration) {
        InputManager.swallowInput = true;
        action.Invoke();
    }
}
