/*
 * Lets an operator resize and move the object this component is attached to with the arrow keys,
 * read through Moga_Input, then switch to the "gabor" scene. Start registers the Moga controller
 * once, and Update runs every frame: first detectPressedKeyOrButton, then the scene-switch inputs,
 * then the arrow keys. Each arrow press changes the transform by 0.05. Left Shift alone changes
 * localScale, neither Shift nor Control changes position, and with Control held the arrows do
 * nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public partial class GaborCalibration : MonoBehaviour
{
    Moga_ControllerManager mogaControllerManager;

    // Use this for initialization
    void Start()
    {
        print("Registering Moga controller...");
        // Unity runs Start before the first Update, so the controller is registered before any
        // frame reads Moga_Input.
        Moga_Input.RegisterMogaController();
    }
    
    // Update is called once per frame
    void Update()
    {
        
        detectPressedKeyOrButton();

        // GetKey is true on every frame the button is held, while the F12 check below uses
        // GetKeyDown, which is true only on the frame of the press; either one loads the same
        // scene.
        if (Moga_Input.GetKey(KeyCode.Joystick1Button14))
        {
            SceneManager.LoadScene("gabor");
        }

        if (Moga_Input.GetKeyDown(KeyCode.F12))
        {
            SceneManager.LoadScene("gabor");
        }

        // GetKeyDown makes each press exactly one step, so two Right presses with Shift take a
        // scale x of 1 to 1.1.
        if (Moga_Input.GetKey(KeyCode.LeftShift) && !Moga_Input.GetKey(KeyCode.LeftControl))
        {
            if (Moga_Input.GetKeyDown(KeyCode.LeftArrow))
            {
                print("scale x down!");
                Vector3 size = gameObject.transform.localScale;
                size.x -= 0.05f;
                gameObject.transform.localScale = size;
            }

            if (Moga_Input.GetKeyDown(KeyCode.RightArrow))
            {
                print("scale x up!");
                Vector3 size = gameObject.transform.localScale;
                size.x += 0.05f;
                gameObject.transform.localScale = size;
            }
            if (Moga_Input.GetKeyDown(KeyCode.UpArrow))
            {
                print("scale y up!");
                Vector3 size = gameObject.transform.localScale;
                size.y += 0.05f;
                gameObject.transform.localScale = size;
            }
            if (Moga_Input.GetKeyDown(KeyCode.DownArrow))
            {
                print("scale y down!");
                Vector3 size = gameObject.transform.localScale;
                size.y -= 0.05f;
                gameObject.transform.localScale = size;
            }
        } else if (!Moga_Input.GetKey(KeyCode.LeftShift) && !Moga_Input.GetKey(KeyCode.LeftControl))
        {
            // This changes transform.position, which is world space, not localPosition.
            if (Moga_Input.GetKeyDown(KeyCode.LeftArrow))
            {
                print("left");
                Vector3 pos = gameObject.transform.position;
                pos.x -= 0.05f;
                gameObject.transform.position = pos;
            }

            if (Moga_Input.GetKeyDown(KeyCode.RightArrow))
            {
                print("right");
                Vector3 pos = gameObject.transform.position;
                pos.x += 0.05f;
                gameObject.transform.position = pos;
            }
            if (Moga_Input.GetKeyDown(KeyCode.UpArrow))
            {
                print("up");
                Vector3 pos = gameObject.transform.position;
                pos.y += 0.05f;
                gameObject.transform.position = pos;
            }
            if (Moga_Input.GetKeyDown(KeyCode.DownArrow))
            {
                print("down");
                Vector3 pos = gameObject.transform.position;
                pos.y -= 0.05f;
                gameObject.transform.position = pos;
            }
        }
    }
}
