/*
 * Drives one row of a list scroller. Setup binds the row to its scroller and data, fills in the
 * icon, title and description, and dims disabled rows. It also wires two clicks: the row itself
 * selects the row, and the inner button hands the data to the scroller's ButtonPressed.
 * SetShowDetail switches between the selected and unselected look and resizes the row between its
 * collapsed and expanded heights, with or without animation. The visible property turns drawing on
 * or off without deactivating the object. ListScrollerData2 is the plain row data; the scroller
 * writes back references to its controller and RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListScrollerController2 : Script {
	public Image _panel;
	public Image _icon;
	public Text _title;
	public Text _description;
	public Button _button;
	public Sprite _selected, _unselected;
	/// <summary>
	/// Row heights in UI units; the scroller reads them from its template for each row's starting
	/// size and for the content height.
	/// </summary>
	public float _collapsedSize = 115;
	public float _expandedSize = 230;
    public ListScrollerData2 data {get; protected set;}
	protected IScroller _scroller;
	protected bool _visible;

    /// <summary>
    /// These are virtual, so a subclass can supply different sprites for the two states.
    /// </summary>
    protected virtual Sprite selectedSprite {
        get { return _selected; }
    }

    protected virtual Sprite unselectedSprite {
        get { return _unselected; }
    }
	
	protected virtual void Start () {}

    private bool _showDetail = true;
    
 	public virtual void SetShowDetail(bool value, bool animate, bool layout = true) {
 		_showDetail = value;
 		_panel.sprite = value ? selectedSprite : unselectedSprite;
		_description.gameObject.SetActive (_showDetail);
		_button.gameObject.SetActive (_showDetail);

 		RectTransform rt = GetComponent<RectTransform>();
		// The delegate takes progress t from 0 to 1 and lerps on 1 - t when collapsing, so either
		// direction reaches its target height at t = 1. With the defaults, expanding at t = 0.5
		// gives 172.5.
		AnimationDelegate anim = delegate(float t) {
			float h = Mathf.Lerp (_collapsedSize, _expandedSize, value ? t : 1 - t);
			rt.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, h);
            // Passing layout false skips re-stacking all rows; the scroller does this while it
            // builds rows and then lays them out once at the end.
            if (layout) _scroller.LayoutDataItems();
		};
		
        // Without animation, the end state is applied at once by calling the delegate with t = 1.
        if (animate) AddAnimation(0.1f, anim);
        else anim(1);
	}

	public virtual bool visible {
		get {
			return _visible;
		}

		set {
			// Repeated values return early, because MarkVisibleRows sets this property on every
			// row after each scroll change.
			if (_visible == value) return;
			
			// Only drawing components are toggled, so a hidden row keeps its size and its place
			// among the scroll content.
			GetComponent<Image>().enabled = value;
			_icon.enabled = value;
			_title.enabled = value;
			_description.enabled = value;
			_button.image.enabled = value;

			_visible = value;
		}
	}

	public virtual void Setup (IScroller scroller, ListScrollerData2 data) {
		_scroller = scroller;
		this.data = data;
		
		_panel.sprite = unselectedSprite;

		Texture2D t = data.icon;
		// The sprite covers the whole texture and uses a bottom-left pivot; a missing icon leaves
		// the sprite null.
		_icon.sprite = t ? Sprite.Create(t, new Rect(0, 0, t.width, t.height), Vector2.zero) : null;

		_title.text = data.name;
		_description.text = data.description;
		
		// Disabled rows are only dimmed to half alpha and still get both click listeners, so the
		// scroller's ButtonPressed decides what a locked row does.
		if (!data.enabled) {
			Color grayBig = new Color(1.0f, 1.0f, 1.0f, 0.5f);
			Color grayLittle = new Color(0.0f, 0.0f, 0.0f, 0.5f);

			_icon.color = grayBig;
			_title.color = grayLittle;
			_description.color = grayLittle;
			_button.GetComponent<Image>().color = grayBig;
		}
		
		GetComponent<Button>().onClick.AddListener(delegate () {
			_scroller.SetSelected(this);
		});
		
		_button.onClick.AddListener(delegate () {
			_scroller.ButtonPressed(this.data);	
		});
	}
}

/// <summary>
/// The fields are public and mutable; the parameterless constructor lets subclasses such as
/// InstrumentItem2 set them directly.
/// </summary>
public class ListScrollerData2 {
	public bool enabled;
	public Texture2D icon;
	public string name;
	public string description;
	public ListScrollerController2 controller;
	public RectTransform rectTransform;
	
	public ListScrollerData2(bool enabled, Texture2D icon, string name, string description) {
		this.enabled = enabled;
		this.icon = icon;
		this.name = name;
		this.description = description;
	}

    public ListScrollerData2()
    {
    }
}
