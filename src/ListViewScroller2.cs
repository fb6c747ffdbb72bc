/*
 * A generic scroll list with one row, cloned from a template controller, for each ItemType data
 * item. Subclasses set dataItems in their Start and then call base Start. The setter destroys the
 * old rows, builds new ones collapsed and sized to the panel, selects the first, sizes the scroll
 * content and stacks the rows from the top down. Start sets the background and back button, and
 * asks LoadingManager for saved scrollPosition and selectedIndex context to apply. It also keeps
 * each row's visible flag matched to whether the row overlaps the viewport. SetSelected keeps at
 * most one row expanded, and SaveContext writes the two context keys.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#pragma warning disable 0693

/// <summary>
/// ListViewScroller
/// Uses a ScrollRect to construct a list of strings.
/// </summary>
public class ListViewScroller2<ItemType> : Script, IScroller where ItemType : ListScrollerData2 {
	public Button backButton;
	public RectTransform _scrollContent;
	public ListScrollerController2 _template;
	
	/// <summary>
	/// _selectedIndex follows the position of _selected within _dataItems and is the value
	/// SaveContext stores.
	/// </summary>
	private List<ItemType> _dataItems;
	protected ListScrollerController2 _selected;
	private int _selectedIndex;
  
    protected List<ItemType> dataItems {
	    get { return _dataItems; }
	    set {	
		    _dataItems = value;
            // destroy the old data model
            foreach (Transform t in _scrollContent) { Destroy(t.gameObject); }

            // construct the new data model
            float w = GetComponentUpwards<RectTransform>().rect.width;
            // A null list just leaves the content empty; an empty list skips selection and layout,
            // and visibility is updated either way.
            if (_dataItems != null) {
                foreach (ItemType item in _dataItems) {
                    ListScrollerController2 c = Instantiate<ListScrollerController2>(_template);
                    // worldPositionStays false keeps the clone's local anchors and scale relative
                    // to the content instead of preserving its world placement.
                    c.transform.SetParent(_scrollContent, false);
                    c.Setup(this, item);
                    // These back references let selection and ScrollTo reach a row's controller
                    // from its data, and let LayoutDataItems move rows through their data.
                    item.controller = c;
                    item.rectTransform = c.GetComponent<RectTransform>();
                    item.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _template._collapsedSize);
                    // Rows are 60 units narrower than the nearest RectTransform found upward; for
                    // example, a 1024-wide panel gives 964-wide rows.
                    item.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, w - 60);
                    // Rows start collapsed with layout off, because later items have no
                    // rectTransform yet.
                    item.controller.SetShowDetail(false, false, false);
                    item.controller.visible = false;
                }

                if (_dataItems.Count > 0) {
                    // The first row is expanded without animation before the height is calculated
                    // and the rows are stacked, so its expanded height is counted when positions
                    // are set.
                    SetSelected(_dataItems[0].controller, false);
                    CalculateHeight();
                    LayoutDataItems();
                }
            }

            MarkVisibleRows();
        }
    }
    
	public void Back() {
		SingletonScript<SoundEffectManager>.i.PlayMenuTick();
        Debug.Log("Back button.");
		SingletonScript<LoadingManager>.i.PopScene();
	}

	private ScrollRect scrollRect {
		get { return _scrollContent.parent.GetComponent<ScrollRect>(); }
	}

	public void LayoutDataItems() {
		float y = 0;
		// Each row's top is the sum of the heights above it. With the first row expanded to 230
		// and the others at 115, rows sit at 0, -230 and -345.
		for (int i = 0; i < _dataItems.Count; i++) {
            ItemType item = _dataItems[i];
		    if (item != null && item.rectTransform != null) {
		        item.rectTransform.anchoredPosition = new Vector2(0, -y);
		        y += item.rectTransform.sizeDelta.y;
		    }
		    else {
		        Debug.LogWarning("TOMFOOLERY! "+_dataItems.Count+" with null rt? "+(item.rectTransform == null));
		    }
		}
	}

    public void CalculateHeight() {
		// One collapsed slot per row plus one expanded height; three rows with the defaults give
		// 115 * 3 + 230 = 575.
		float h = _template._collapsedSize * dataItems.Count + _template._expandedSize;
		_scrollContent.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);
	}
	
    protected virtual void Start() {
	    Camera.main.backgroundColor = new Color(0.609375f, 0.484375f, 0.19921875f, 1.0f);
	 	// StandaloneEcho builds skip the menu fade-out and hide the back button.
	 	if (SingletonScript<BuildMode>.i.buildMode != BuildMode.BuildTypeMode.StandaloneEcho) SingletonScript<MainMenuManager>.i.FadeOut();
	 	
	 	backButton.gameObject.SetActive(SingletonScript<BuildMode>.i.buildMode != BuildMode.BuildTypeMode.StandaloneEcho);

		// Maintain where we were before, when returning
		SingletonScript<LoadingManager>.i.GetContext("scrollPosition", delegate (object pos) {
			// The saved value is the ScrollRect's normalized vertical position, where 1 is the top
			// and 0 the bottom, as written by SaveContext.
			scrollRect.verticalNormalizedPosition = (float) pos;
		});
		
        // Maintain our selected index too
		SingletonScript<LoadingManager>.i.GetContext("selectedIndex", delegate (object index) {
			_selectedIndex = (int) index;
			// Reselection waits for a zero-delay AddDelayed. It indexes dataItems, so the saved
			// index must fall inside the list the subclass built.
			AddDelayed(0.0f, delegate() {
					SetSelected(dataItems [_selectedIndex].controller, false);
                });
        });

        // Every scroll movement recomputes which rows overlap the viewport.
        scrollRect.onValueChanged.AddListener(delegate(Vector2 v) {
            MarkVisibleRows();
		});
	}
	
    public void ScrollTo(int i) {
        Vector2 new_value = _scrollContent.anchoredPosition;
        // Offsets the content by i collapsed heights, so row i reaches the top when every row
        // above it is collapsed; i = 3 with the defaults gives y = 345.
        new_value.y = i * _template._collapsedSize;
        _scrollContent.anchoredPosition = new_value;
        SetSelected(dataItems[i].controller, false);
    }
    
	/// <summary>
	/// Maps a local rect through a matrix to an axis-aligned rect around the transformed corners.
	/// The center is transformed; each half-extent takes the larger of the two diagonal projections
	/// on its axis; and d divides out the projective term, which is 1 for an affine matrix.
	/// </summary>
	private static Rect TransformRect(Matrix4x4 m, Rect r) {
		// from http://answers.unity3d.com/questions/732905/ui-image-rect-transformation-to-world-coordinates.html
		Vector4 center = m.MultiplyPoint(new Vector4(r.x + 0.5f * r.width, r.y + 0.5f * r.height, 0.0f, 1.0f));
		
		float xm = 0.5f * Mathf.Max (Mathf.Abs (r.width * m[0] + r.height * m[4]), Mathf.Abs(r.width * m[0] - r.height * m[4]));
		float ym = 0.5f * Mathf.Max (Mathf.Abs (r.width * m[1] + r.height * m[5]), Mathf.Abs(r.width * m[1] - r.height * m[5]));
		float d = Mathf.Abs(center.w) + Mathf.Min (Mathf.Abs (r.width * m[3] + r.height * m[7]), Mathf.Abs(r.width * m[3] - r.height * m[7])) + m[15];
		
		return new Rect ((center.x - xm) / d, (center.y - ym) / d, 2.0f * xm / d, 2.0f * ym / d);
	}
	
	private static Rect WorldRect(RectTransform t) {
		return TransformRect (t.localToWorldMatrix, t.rect);
	}
	
	private void MarkVisibleRows() {
		// The viewport and each row are compared in world space, so the test works whatever the
		// content's scroll offset or the canvas scale.
		Rect view = WorldRect(_scrollContent.parent.transform as RectTransform);
		foreach (RectTransform t in _scrollContent) {
			Rect r = WorldRect(t);
			t.GetComponent<ListScrollerController2>().visible = r.Overlaps(view);
		}
	}

	/// <summary>
	/// Writes the two keys that Start reads back: the normalized scroll position and the selected
	/// row index.
	/// </summary>
	protected void SaveContext() {
		SingletonScript<LoadingManager>.i.SetContext("scrollPosition", scrollRect.verticalNormalizedPosition);
		SingletonScript<LoadingManager>.i.SetContext("selectedIndex", _selectedIndex);
	}
	
	public virtual void SetSelected(ListScrollerController2 controller, bool animate=true) {
		// Selecting the current row does nothing; otherwise the old row collapses and the new one
		// expands, both using the same animate flag.
		if (_selected == controller) return;
		if (_selected) _selected.SetShowDetail(false, animate);
		_selected = controller;
		_selected.SetShowDetail(true, animate);
        // The index is found by looking up the controller's data in dataItems, and is -1 if the
        // data isn't there.
        _selectedIndex = dataItems.IndexOf(controller.data as ItemType);
	}

    /// <summary>
    /// The base version only logs; subclasses override it to act on the pressed row's data.
    /// </summary>
    public virtual void ButtonPressed(ListScrollerData2 item) {
        Debug.Log("Button Pressed! (Override me!)");
    }
}
