using System;
using UnityEngine;

public partial class GaborCalibration
{
    /// <summary>
    /// Prints each key or gamepad button that goes down this frame.
    /// </summary>
    void detectPressedKeyOrButton()
    {
        foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
        {
            if (Moga_Input.GetKeyDown(key))
            {
                print("Pressed: " + key);
            }
        }
    }
}
