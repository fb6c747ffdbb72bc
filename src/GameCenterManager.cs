/*
 * Wraps Unity's Social API for Game Center sign-in, leaderboard scores, achievement progress and
 * the built-in achievement and leaderboard screens. Start begins authentication. On success,
 * ProcessAuthentication turns on completion banners and loads achievements, which
 * ProcessLoadedAchievements only logs. Reporting and UI calls do nothing unless isAuthenticated
 * reports a signed-in user, so any call made before sign-in finishes is dropped rather than
 * queued.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.GameCenter;

public class GameCenterManager : SingletonScript<GameCenterManager>
{
    public void Start(){
        // Every entry point returns early in the useSubduedColors build, so Social is never used
        // in it; elsewhere the player signs in here.
        if(SingletonScript<BuildMode>.i.useSubduedColors){
            return;
        }
        Social.localUser.Authenticate(ProcessAuthentication);
    }
        
    /// <summary>
    /// boardName is passed to ReportScore as the leaderboard ID, and the result goes to
    /// ScoreReported.
    /// </summary>
    public void SetLeaderboardScore(string boardName, long val){
        if(SingletonScript<BuildMode>.i.useSubduedColors){
            return;
        }
        if(isAuthenticated()){
            Debug.Log ("Submitting leaderboard score: <"+boardName+"> with score; " + val);
            Social.ReportScore(val, boardName, ScoreReported);
        }
    }
    public void SetAchievementProgress(string cheevoName, float progress){
        if(SingletonScript<BuildMode>.i.useSubduedColors){
            return;
        }
        if(isAuthenticated()){
            // cheevoName is the achievement ID; progress is forwarded unchanged, with no clamping
            // or scaling here.
            Social.ReportProgress(cheevoName, progress, CheevoReported); 
        }
    }
    
    /// <summary>
    /// The report callbacks accept the success flag and take no action on it, so a failed
    /// submission is not retried.
    /// </summary>
    public void ScoreReported (bool b){
    }
    public void CheevoReported (bool b){
    }
    
    private void ProcessAuthentication (bool success) {
        if(SingletonScript<BuildMode>.i.useSubduedColors){
            return;
        }
        if (success) {
            Debug.Log("Authenticated, checking achievements");
            // Passing true makes Game Center show its own banner when an achievement completes.
            GameCenterPlatform.ShowDefaultAchievementCompletionBanner(true);
            // Request loaded achievements, and register a callback for processing them
            Social.LoadAchievements(ProcessLoadedAchievements);
        }else{
            Debug.Log("Failed to authenticate");
        }
    }
    
    private void ProcessLoadedAchievements (IAchievement[] achievements) {
        if(SingletonScript<BuildMode>.i.useSubduedColors){
            return;
        }
        // An empty array is only logged as an error; no state changes in either branch.
        if(achievements.Length == 0){
            Debug.Log("Error: no achievements found");
        }else{
            Debug.Log("Got " + achievements.Length + " achievements");
        }
    }
    

    /// <summary>
    /// Returns false in the useSubduedColors build, so every isAuthenticated-guarded call is also
    /// skipped there.
    /// </summary>
    public bool isAuthenticated () {
        if(SingletonScript<BuildMode>.i.useSubduedColors){
            return false;
        }
        return Social.localUser.authenticated;
    }
    public void ShowAchievementsUI(){
        if(SingletonScript<BuildMode>.i.useSubduedColors){
            return;
        }
        if(isAuthenticated()){
            Social.ShowAchievementsUI();
        }
    }
    public void ShowLeaderboardUI () {
        if(SingletonScript<BuildMode>.i.useSubduedColors){
            return;
        }
        if(isAuthenticated()){
            Social.ShowLeaderboardUI();
        }
    }
}
