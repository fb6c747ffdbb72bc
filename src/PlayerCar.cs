/*
 * Player car type; it adds nothing to RaceCar.
 */
using UnityEngine;

public class PlayerCar : RaceCar {
}
