/*
 * Shows or hides a white square sprite loaded from Resources in Start, and holds a pattern array
 * with a frame counter that is stepped through entry by entry.
 */
using UnityEngine;

public class PhotosensorPatch : MonoBehaviour {

    // Use this for initialization
    public Sprite sprite;

    private int[] patternArray;
    private int frameCounter;
	void Start ()
    {
        // Replaces any sprite assigned to the public field in the Inspector with the loaded one.
        sprite = Resources.Load<Sprite>("square_white");
	}
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public void setPatternArray(int[] patternArray)
    {
        this.patternArray = patternArray;
    }

    public void incrementFrameCounter()
    {
        frameCounter = frameCounter + 1;
    }

    public int getNextPatternArray()
    {
        // Returns the entry at frameCounter, then advances it, and throws once the counter passes
        // the end of the array.
        return patternArray[frameCounter++];
    }

    public int getFrameCounter()
    {
        return frameCounter;
    }

    public void resetFrameCounter()
    {
        frameCounter = 0;
    }

    public void show()
    {
        this.gameObject.GetComponent<SpriteRenderer>().sprite = sprite;
    }

    public void hide()
    {
        this.gameObject.GetComponent<SpriteRenderer>().sprite = null;
    }
}
