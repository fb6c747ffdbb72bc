/*
 * Slide-down main menu bar that exists only in the StandaloneEcho build. Start removes the buttons
 * that the build settings hide, labels the cheat and debug toggles, and places the bar at its open
 * offset. menuY drives the RectTransform's y position: MenuOpen, MenuClose and MenuToggle animate
 * it with Hermite easing, while FadeIn and FadeOut animate the CanvasGroup alpha. The remaining
 * public methods are button handlers that log analytics events, open web pages, push scenes or
 * flip global cheat and debug flags.
 */
using UnityEngine.UI;
using UnityEngine;

public class TopDownMenuUI : SingletonScript<TopDownMenuUI> {
    private RectTransform _rt;
    /// <summary>
    /// The RectTransform is fetched lazily and cached, so menuY works even if it is read before
    /// Start runs.
    /// </summary>
    RectTransform rt {
        get {
            if(_rt == null){
                _rt = GetComponent<RectTransform>();
            }
            return _rt;
        }
    }
    /// <summary>
    /// cg is assigned in Start, so FadeIn, FadeOut and FadeInNow must only be called after Start.
    /// </summary>
    private CanvasGroup cg;
    public Button tunerButton;
    public Button facebookButton;
    public Button twitterButton;
    public Button gameCenterButton;
    public Button instrumentChangeButton;
    public Button noteRacerButton;
    public CanvasGroup debugGroup;
    public Text debugButtonText;
    public Text cheatButtonText;
    
    /// <summary>
    /// menuY equals scrollAmount when the menu is fully open and 0 when it is closed.
    /// </summary>
    public float scrollAmount = 150;

    public void Start(){
    	if(SingletonScript<BuildMode>.i.buildMode != BuildMode.BuildTypeMode.StandaloneEcho){
            // Unity defers Destroy until the end of the frame, so the rest of Start still runs on
            // a menu that is being removed.
            Destroy(gameObject);
        }

    	cg = GetComponent<CanvasGroup>();

    	if(!SingletonScript<BuildMode>.i.ShowTuner){
    		// tunerButton has no null check, so it must be assigned whenever ShowTuner is false.
    		Destroy(tunerButton.gameObject);
    	}
    	
    	// These three buttons may be left unassigned; each is removed only if present and social
    	// buttons are hidden.
    	if(SingletonScript<BuildMode>.i.hideSocialMediaButtons && twitterButton != null){
    		Destroy(twitterButton.gameObject);
    	}
    	if(SingletonScript<BuildMode>.i.hideSocialMediaButtons && gameCenterButton != null){
    		Destroy(gameCenterButton.gameObject);
    	}
    	if(SingletonScript<BuildMode>.i.hideSocialMediaButtons && facebookButton != null){
    		Destroy(facebookButton.gameObject);
    	}

    	if(SingletonScript<BuildMode>.i.useSubduedColors && noteRacerButton != null){
    		Destroy(noteRacerButton.gameObject);
    	}

    	// The instrument button's sprite comes from the build settings, so each build shows its
    	// own instrument.
    	if(instrumentChangeButton){
    		instrumentChangeButton.GetComponent<Image>().sprite = SingletonScript<BuildMode>.i.instrumentSelectionSprite;
    	}
    	
        // debugGroup, cheatButtonText and debugButtonText must be assigned, because they are used
        // without null checks.
        debugGroup.gameObject.SetActive (SingletonScript<NativeCodeManager>.i.showCheatModeButton);
        cheatButtonText.text = NativeCodeManager.CHEAT_MODE ? "Cheat ON" : "Cheat OFF";
        debugButtonText.text = NativeCodeManager.DEBUG_MODE ? "Debug ON" : "Debug OFF";

        if (noteRacerButton != null)
        {
            noteRacerButton.image.sprite = SingletonScript<BuildMode>.i.NoteRacerSpriteForPAGCrossPromotion;
        }

        // Starting at scrollAmount means MenuOpenAmount returns 1 right after Start.
        menuY = scrollAmount; // a hack for quick jumps into menuOpen state:
        // user goes to EconiGame, (gets a chord completed),
        // loads a lesson and introduces their PAG to the metaphor
        // then completes another chord on their instrument
        // then hits the escape button on EconiGame
        // now we return to the main menu here.
    }
    public void NoteRacerButton()
    {
        FlurryAnalytics.logEvent("NoteRacerMoreApps");
        Application.OpenURL(SingletonScript<BuildMode>.i.urlForCrossPromotingPAGandNR);
    }
    public void OnDisable(){
        SingletonScript<TopDownMenuUI>.ForceReload();
    }
    public void OnEnable(){
        SingletonScript<TopDownMenuUI>.ForceReload();
    }
    /// <summary>
    /// The setter writes only y; x and z are always reset to 0.
    /// </summary>
    public float menuY {
        get {
            return rt.anchoredPosition3D.y;
        }
        set {
            rt.anchoredPosition3D = new Vector3(0, value, 0);
        }
    }
    public override void OnLevelWasLoaded (){
        base.OnLevelWasLoaded();
        menuY = scrollAmount; // a hack for quick jumps into menuOpen state:
        // user goes to EconiGame, (gets a chord completed),
        // loads a lesson and introduces their PAG to the metaphor
        // then completes another chord on their instrument
        // then hits the escape button on EconiGame
        // now we return to the main menu here.
    }
    
    public float MenuOpenAmount () {
        // With scrollAmount 150, menuY 75 gives 0.5. If scrollAmount is 0, the float division
        // yields infinity or NaN.
        return menuY / scrollAmount;
    }
    
    public void MenuClose () {
        // The close animation lasts 0.4 s and always starts from scrollAmount rather than the
        // current menuY, so closing a half-open menu first jumps it to fully open.
        AddAnimation(0.4f, delegate(float amount) {
            Script.AnimationDelegate ad = delegate(float a) {
                menuY = Mathfx.Hermite(scrollAmount, 0, a);
            };
            ad(amount);
        });
    }
    
    public void MenuOpen () {
        // This mirrors MenuClose, always easing from 0 up to scrollAmount.
        AddAnimation(0.4f, delegate(float amount) {
            Script.AnimationDelegate ad = delegate(float a) {
                menuY = Mathfx.Hermite(0, scrollAmount, a);
            };
            ad(amount);
        });
    }
    
    public void MenuToggle () {
        // The menu counts as open from the halfway point: with scrollAmount 150, menuY 80 closes
        // with the menuOut sound, while 70 opens with menuIn.
        if(menuY >= scrollAmount/2){
            if(SingletonScript<SoundEffectManager>.i.menuOut){
                AudioSourcex.PlayClip(SingletonScript<SoundEffectManager>.i.menuOut);
            }
            MenuClose();
        }else{
            if(SingletonScript<SoundEffectManager>.i.menuIn){
                AudioSourcex.PlayClip(SingletonScript<SoundEffectManager>.i.menuIn);
            }
            MenuOpen();
        }
    }

    public void FadeOut () {
        // Fades only from full opacity, so a call made during a fade, or while the menu is already
        // hidden, is ignored.
        if(cg.alpha >= 1){
            AddAnimation(0.3f, delegate(float amount) {
                Script.AnimationDelegate ad = delegate(float a) {
                    cg.alpha = 1-a;
                };
                ad(amount);
            });
        }
    }

    public void FadeIn () {
        Debug.Log("Fade in menu");
        // Fades only from fully transparent; at any partial alpha, FadeIn does nothing and
        // FadeInNow is needed instead.
        if(cg.alpha <= 0){
            AddAnimation(0.3f, delegate(float amount) {
                Script.AnimationDelegate ad = delegate(float a) {
                    cg.alpha = a;
                };
                ad(amount);
            });
        }
    }
    public void FadeInNow () {
        cg.alpha = 1;
    }
    
    public void InstrumentSelectionScroller () {
        SingletonScript<LoadingManager>.i.PushScene("InstrumentSelectionScroller");
    }
    
    public void GameCenterLeaderboard () {
        FlurryAnalytics.logEvent("GameCenterLeaderboardMainMenu");
        SingletonScript<GameCenterManager>.i.ShowLeaderboardUI();
    }
    
    
    public void Facebook () {
        FlurryAnalytics.logEvent("FacebookClick");
        Application.OpenURL("http://facebook.com/EvdaToMusic");
    }

    public void Twitter () {
        FlurryAnalytics.logEvent("TwitterClick");
        Application.OpenURL("http://twitter.com/EvdaToMusic");
    }
    
    public void Stats () {
        SingletonScript<LoadingManager>.i.PushScene("StatsScene");
    }

    public void Tuner () {
        SingletonScript<LoadingManager>.i.PushScene(SingletonScript<BuildMode>.i.TuningGameScene());
    }
    
    public void MoreApps () {
        FlurryAnalytics.logEvent("MoreApps");
        Application.OpenURL("http://appstore.com/atplaymusic");
    }
    
    public void FAQ () {
        SingletonScript<LoadingManager>.i.PushFAQScene();
    }

    public void Songs () {
        SingletonScript<LoadingManager>.i.PushScene("SongScroller");
    }
    
    public void PlayMenuTick () {
        SingletonScript<SoundEffectManager>.i.PlayMenuTick();
        // The menu tick also sets InputManager's swallowInput flag, alongside the button's own
        // action.
        InputManager.swallowInput = true;
    }

    public void ToggleCheat () {
        // Cheat mode changes the song data, so the song list is reset and the scene reloaded after
        // the flag flips.
        NativeCodeManager.CHEAT_MODE = !NativeCodeManager.CHEAT_MODE;
        SingletonScript<SongList>.i.ResetSongs();
        SingletonScript<LoadingManager>.i.ReloadScene();
        cheatButtonText.text = NativeCodeManager.CHEAT_MODE ? "Cheat ON" : "Cheat OFF";
    }

    public void ToggleDebug () {
        NativeCodeManager.DEBUG_MODE = !NativeCodeManager.DEBUG_MODE;
        debugButtonText.text = NativeCodeManager.DEBUG_MODE ? "Debug ON" : "Debug OFF";
    }

    public void Reset () {
        // This clears every PlayerPrefs key the app uses, not just the menu's own, then song
        // history, and then reloads.
        PlayerPrefs.DeleteAll();
        SingletonScript<SongList>.i.DeleteAllSongHistory();
        SingletonScript<LoadingManager>.i.ReloadScene();
    }
    
    public void CustomAd () {
        SingletonScript<TestUnityAds>.i.ShowAd();
    }
}
