/*
 * Places a car on the curved track: x and y offset the track point returned for distance z.
 */
using UnityEngine;

public class RaceCar : Script {

  protected Vector3 _curvedPosition;
  public Vector3 curvedPosition {
    get { return _curvedPosition; } 
    set {
      _curvedPosition = value;
      transform.localPosition = new Vector3(value.x, value.y, 0) + SceneryScroller.i.GetPositionAtZ(value.z);
    }
  }

}
