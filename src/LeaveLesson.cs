/*
 * Scalable UI component whose OnGUI draws nothing.
 */
using UnityEngine;

class LeaveLesson : ScalableUI
{
    public void OnGUI()
    {
    }
}
