/// <summary>
/// Holds a shared clock: SetTime overwrites it and raises timeChanged with the new time,
/// IncrementTime adds to it and raises timeIncremented with the delta, and Clear drops every
/// subscriber of both.
/// </summary>
public class TimeManager : SingletonScript<TimeManager> {

	public float currentTime;

	public delegate void TimeChangedEvent(float t);
	public delegate void TimeIncrementedEvent(float dt);

	public event TimeChangedEvent timeChanged;
	public event TimeIncrementedEvent timeIncremented;
	public void SetTime(float time){
		currentTime=time;
		if (timeChanged != null){
			timeChanged(currentTime);
		}
	}
	public void IncrementTime(float dt){
		currentTime+=dt;
		if (timeIncremented != null){
			timeIncremented(dt);
		}
	}
	public float GetTime(){
		return currentTime;
	}

	public void Clear(){
		timeChanged = null;
		timeIncremented = null;
	}
}
