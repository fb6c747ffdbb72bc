/*
 * A touchable w by h square centred on its transform that runs clickAction on release, but only
 * while the stats page's second camera shows it vertically.
 */
using UnityEngine;


public class ClickableSeeBest : Touchable {

    public delegate void ClickAction();
    public float w = 20;
    public float h = 20;
    public ClickAction clickAction;

    public override bool clickedAtPoint(Vector3 p) {
        return new Rect(transform.position.x + -w / 2f, transform.position.y + -h / 2f, w, h).Contains(p);

    }

    protected void OnDrawGizmos() {
        Gizmos.color = Color.red;
        Rect draggableRect = new Rect(-w / 2f, -h / 2f, w, h);
        Gizmos.DrawWireCube(draggableRect.center + new Vector2(transform.position.x, transform.position.y), new Vector3(draggableRect.width, draggableRect.height, 1));
    }

    public override void EndTouch(float duration) {

        if (InputManager.swallowInput) {
            return;
        }
        // Input is swallowed before the visibility check, so a release while off screen is still
        // consumed.
        InputManager.swallowInput = true;
        Camera c = SingletonScript<StatsPageManager>.i.secondCamera;
        Vector3 vp = c.WorldToViewportPoint(transform.position);
        // A viewport y outside 0–1 means the box is scrolled out of the second camera's view.
        if (vp.y > 1 || vp.y < 0) {
            return;
        }
        if (clickAction != null) {
            clickAction.Invoke();
        }
    }
}
