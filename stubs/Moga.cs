// Stand-in for the Moga gamepad plug-in: the controller needs no registration here, and keys and
// buttons are asked of Input.
using UnityEngine;

public class Moga_Input
{
    public static void RegisterMogaController()
    {
    }

    public static bool GetKey(KeyCode key)
    {
        return Input.GetKey(key);
    }

    public static bool GetKeyDown(KeyCode key)
    {
        return Input.GetKeyDown(key);
    }
}

public class Moga_ControllerManager
{
}
