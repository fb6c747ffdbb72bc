/*
 * Scrolls a curved track toward the camera and stages car passes. Update advances an offset at
 * _speed. Each time the offset passes one section length, the front section is destroyed and a new
 * one is appended. The sections are then laid out along an arc that bends by _trackAngle each.
 * Pass swings the player to the other lane, briefly raises _speed and brings a rival back from
 * ahead; GetPassed sends a rival forward past the player. status gates chord input in the game
 * manager: Discard before the start and after Finish, Delay during a pass, and Ready once it
 * settles.
 */
using UnityEngine;
using System.Collections.Generic;

public class SceneryScroller : SingletonScript<SceneryScroller> {

  public enum Status { Ready, Delay, Discard }

  public Transform _track;
  /// <summary>
  /// In each art set the last prefab is the finish section and the second to last the plain one;
  /// random picks come from all entries but the last.
  /// </summary>
  public GameObject[] _trackPrefabs;
  public GameObject[] _forestPrefabs;
  public GameObject[] _pineForestPrefabs;
  public enum TrackArt { Desert, LeafyForest, PineForest }
  enum TrackSectionStatus { Random, Finish, Plain}
  /// <summary>
  /// The Finish state reverts to Random after one section, so exactly one finish section is queued.
  /// </summary>
  TrackSectionStatus _trackStatus = TrackSectionStatus.Random;

  protected List<Transform> _trackSections = new List<Transform>();
  public int _trackMaxSections = 10;
  public float _trackSegmentLength = 1.5f;
  public float _cruiseSpeed = 10f;
  private float _speed = 10;
  public float cruiseSpeed {
    get { return _cruiseSpeed * 1; }
  }
  public float _trackAngle;

  public Transform _cars;
  public GameObject _playerCar;
  public Transform _rightLane;
  public Transform _leftLane;
  public float _laneChangeDuration = .5f;
  public Transform _otherRight;
  public Transform _otherLeft;
  protected bool _isLeft = false;

  public float _otherCarDistance = 10;
  public float _otherCarCatchupTime = 2;

  public GameObject[] _otherCarPrefabs;
  private float _trackOffset;
  public TrackArt _trackArt = TrackArt.Desert;
  public GameObject[] trackPrefabs {
    get { 
      if(_trackArt == TrackArt.LeafyForest)
        return _forestPrefabs; 
      if(_trackArt == TrackArt.PineForest)
        return _pineForestPrefabs; 
      
      return _trackPrefabs; 
    }
  }
  public Status status { get; private set; }
  // Use this for initialization
  private void Start() {
    for(int i = 0; i < _trackMaxSections; i++) {
      PushNextTrackSegment();
    }
    status = Status.Discard;
  }

  private void PushNextTrackSegment() {
    // With 6 prefabs, random picks are 0 to 4, plain is 4 and finish is 5.
    int end = trackPrefabs.Length - 1;
    int plain = trackPrefabs.Length - 2;
    int finish = trackPrefabs.Length - 1;
    int randomIndex = 0;

    switch(_trackStatus) {
      case TrackSectionStatus.Random:  
        randomIndex = UnityEngine.Random.Range(0, end);
        break;
      case TrackSectionStatus.Finish:
        randomIndex = finish;
        _trackStatus = TrackSectionStatus.Random;
        break;
      case TrackSectionStatus.Plain:
        randomIndex = plain;
        break;
    }

    var tr = Instantiate(trackPrefabs[randomIndex]).transform;
    tr.parent = _track;
    _trackSections.Add(tr);
  }

  /// <summary>
  /// With a section length of 1.5 and an angle of 3, segLength is 180. Distance 10 then gives about
  /// 0.1745 rad and the point (0, -1.74, 9.85).
  /// </summary>
  public Vector3 GetPositionAtZ(float raceDist) {
    float segLength = _trackSegmentLength / _trackAngle * 360;
    float segPos = raceDist / (segLength) * Mathf.PI;
    return new Vector3(0, -Mathf.Sin(segPos) * raceDist, Mathf.Cos(segPos) * raceDist);
  } 

  void Update() {
    // A loop rather than an if handles a frame that advances more than one section; the section
    // count stays constant.
    while(_trackOffset > _trackSegmentLength) {
      _trackOffset -= _trackSegmentLength;

      Destroy(_trackSections[0].gameObject);
      _trackSections.RemoveAt(0);
      PushNextTrackSegment();
    }

    float radius = -_trackOffset;

    // With an offset of 0.75, a length of 1.5 and an angle of 3, the first section is tilted -1.5
    // degrees. The next ones are tilted 1.5, 4.5 and so on, each starting where the previous one
    // ends.
    float curAngle = -_trackOffset / _trackSegmentLength * _trackAngle;

    Vector3 newPos = new Vector3(0, -Mathf.Sin(Mathf.Deg2Rad * curAngle) * radius, Mathf.Cos(Mathf.Deg2Rad * curAngle) * radius);

    for(int i = 0; i < _trackSections.Count; i++) {
      Transform tr = _trackSections[i];
      tr.localRotation = Quaternion.Euler(curAngle, 0, 0);

      tr.localPosition = newPos;
      newPos = new Vector3(0, newPos.y + -Mathf.Sin(Mathf.Deg2Rad * curAngle) * _trackSegmentLength, newPos.z + Mathf.Cos(Mathf.Deg2Rad * curAngle) * _trackSegmentLength);
      curAngle += _trackAngle;
    }

    // The offset grows by _speed per second, which Pass raises for a while.
    _trackOffset += Time.deltaTime * _speed;
  }

  /// <summary>
  /// The lane change eases with a Hermite curve, and its yaw peaks halfway, where t(1-t) is 0.25.
  /// At 45% of the change the speed bump starts. With distance 10, cruise 10 and catch-up 2,
  /// accelFactor is 3 and _speed peaks at 17.5 before returning to 10. Only with addCar does status
  /// return to Ready, halfway through the catch-up. _isLeft flips at that delayed point, so the
  /// next pass uses the other lane.
  /// </summary>
  public void Pass(bool addCar = true) {
    Debug.Log("Passing a car (" + addCar + ")! " + Time.time);
    passCount++;

    status = Status.Delay;

    var player = _playerCar.transform;

    var playerPos = _playerCar.transform.position;
    var targetPos = _isLeft ? _leftLane.position : _rightLane.position;

    AddAnimation(_laneChangeDuration, t => {
      player.position = Vector3.Lerp(playerPos, targetPos, Mathfx.Hermite(0, 1, t));
      player.localRotation = Quaternion.AngleAxis((targetPos.x - playerPos.x) * 100 * t * (1-t), Vector3.up);
    });

    AddDelayed(_laneChangeDuration * .45f, () => {
      AddAnimation(_otherCarCatchupTime, t => {
        var accelFactor = _otherCarDistance / cruiseSpeed / _otherCarCatchupTime * 6;
        var catchupSpeedup = accelFactor * t * (1-t);
        _speed = cruiseSpeed * (1 + catchupSpeedup);
      });

      RaceCar newCar = null;
      if(addCar) {
        AddDelayed(_otherCarCatchupTime * .5f, () => {
          status = Status.Ready;
        });

        var otherPos = (_isLeft ? _otherLeft : _otherRight).localPosition + _otherCarDistance * Vector3.forward;

        var go = InstantiatePrefab();
        go.transform.parent = _cars;
        newCar = go.GetComponent<RaceCar>();
        newCar.curvedPosition = otherPos;

        AddAnimation(_otherCarCatchupTime, t => {
          // The new rival slides from _otherCarDistance ahead back to its lane position over the
          // catch-up time.
          newCar.curvedPosition = otherPos - Vector3.forward * (t* _otherCarDistance);
        });
      }

      AddAnimation(_otherCarCatchupTime, t => {
        foreach(Transform tr in _cars) {
          var car = tr.GetComponent<RaceCar>();
          if(car == newCar) continue;
          
          // Other cars drift back by the extra speed; any whose world z falls below 0 is
          // destroyed.
          car.curvedPosition -= Time.deltaTime * (_speed - cruiseSpeed) * Vector3.forward;
          Vector3 pos = tr.position;

          if(pos.z < 0) Destroy(tr.gameObject);
        }
      });

      _isLeft = !_isLeft;

    });
  }
  /// <summary>
  /// Counts every Pass call, including the one at "Go!" and the final one.
  /// </summary>
  protected int passCount = 0;
  /// <summary>
  /// Early passes use prefab 0 or 1. Once passCount exceeds 2, there is an 80% chance of an index
  /// from 2 upward based on Random.value times 8.
  /// </summary>
  public GameObject InstantiatePrefab() {
    int index = UnityEngine.Random.value > .5f ? 0 : 1;
    if(passCount > 2 && UnityEngine.Random.value > .2f) {
      index = 2 + (int)(UnityEngine.Random.value * 8);
    }
    return Instantiate(_otherCarPrefabs[index]);
  }

  /// <summary>
  /// A rival appears level with the player in the lane chosen by _isLeft and moves
  /// _otherCarDistance forward over 1.5 s. Input reopens after 0.375 s, and the rival is destroyed
  /// when its animation ends.
  /// </summary>
  public void GetPassed() {
    status = SceneryScroller.Status.Delay;
    var otherPos = (_isLeft ? _otherLeft : _otherRight).localPosition;
    otherPos.z = 0;
    var other = InstantiatePrefab();
    other.transform.parent = _cars;
    var car = other.GetComponent<RaceCar>();
    car.curvedPosition = otherPos;
    Coroutine coroutine = AddAnimation(1.5f, t => {
      // The check skips frames after the car object has been destroyed.
      if(car) car.curvedPosition = otherPos + _otherCarDistance * t * Vector3.forward;
    });


    AddDelayed(1.5f * .25f, () => {
      status = Status.Ready;
    });

    AddDelayed(coroutine, () => {
      Destroy(other);
    });
	}

  /// <summary>
  /// Makes a last pass without a rival and queues the finish section. Discard stops the race clock
  /// and chord input.
  /// </summary>
  public void Finish() {
    Debug.Log("Finish race! " + Time.time);
    Pass(false);
    _trackStatus = TrackSectionStatus.Finish;
    status = Status.Discard;
  }
}
