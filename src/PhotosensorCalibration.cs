/*
 * Lets the operator nudge and resize this object from the keyboard while holding Left Control.
 * Without Left Shift, arrow presses move the position by 0.02 world units; with Left Shift, they
 * change localScale by 0.05. Each press acts once because GetKeyDown is true only on the frame the
 * key goes down.
 */
using UnityEngine;

public class PhotosensorCalibration : MonoBehaviour
{
    // Use this for initialization
    void Start ()
    {
		
	}
	
	// Update is called once per frame
	void Update ()
    {
    // Requiring Shift to be up keeps this move branch and the scale branch below from both running
    // on the same press.
    if( (Input.GetKey(KeyCode.LeftControl)) && !(Input.GetKey(KeyCode.LeftShift)) )
    {
        // The else-if chain applies at most one move per frame, even if several arrows go down
        // together.
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            print("ps pos left");
            Vector3 vec = this.gameObject.transform.position;
            vec.x -= 0.02f;
            this.gameObject.transform.position = vec;
        }
        else if(Input.GetKeyDown(KeyCode.RightArrow))
        {
            print("ps pos right");
            Vector3 vec = this.gameObject.transform.position;
            vec.x += 0.02f;
            this.gameObject.transform.position = vec;
        }
        else if(Input.GetKeyDown(KeyCode.UpArrow))
        {
            print("ps pos up");
            Vector3 vec = this.gameObject.transform.position;
            vec.y += 0.02f;
            this.gameObject.transform.position = vec;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            print("ps pos down");
            Vector3 vec = this.gameObject.transform.position;
            vec.y -= 0.02f;
            this.gameObject.transform.position = vec;
        }
    }

 if( (Input.GetKey(KeyCode.LeftControl)) && (Input.GetKey(KeyCode.LeftShift)) )
    {
        // Unlike the move chain, these are separate ifs, so several scale changes can apply in one
        // frame.
        if(Input.GetKeyDown(KeyCode.LeftArrow))
        {
            print("ps scale x down!");
            Vector3 vec = this.gameObject.transform.localScale;
            // Scale is not clamped: from 0.25, five presses give about 0, and a sixth gives a
            // negative value, which mirrors the sprite.
            vec.x -= 0.05f;
            this.gameObject.transform.localScale = vec;
        }
        if(Input.GetKeyDown(KeyCode.RightArrow))
        {
            print("ps scale x up!");
            Vector3 vec = this.gameObject.transform.localScale;
            vec.x += 0.05f;
            this.gameObject.transform.localScale = vec;
        }
        if(Input.GetKeyDown(KeyCode.UpArrow))
        {
            print("ps scale y up!");
            Vector3 vec = this.gameObject.transform.localScale;
            vec.y += 0.05f;
            this.gameObject.transform.localScale = vec;
        }
        if(Input.GetKeyDown(KeyCode.DownArrow))
        {
            print("ps scale y down!");
            Vector3 vec = this.gameObject.transform.localScale;
            vec.y -= 0.05f;
            this.gameObject.transform.localScale = vec;
        }
    }
    
    }
}
