/*
 * Draws a crosshair sprite that is shown or hidden by changing its color and sorting order, and
 * steps through an integer pattern array one entry per call. Init must run before show or hide,
 * since it fetches the renderer.
 */
using UnityEngine;

public class Crosshair : MonoBehaviour
{
    private SpriteRenderer rdr;

    private float frequency;
    private int[] patternArray;
    private int patternArrayIdx;
    
	// Start is called before the first frame update
	void Start()
    {
    }

    public void Init()
    {
        rdr = this.gameObject.GetComponent<SpriteRenderer>();
        Debug.Log("RDR set!");
    }

	// Update is called once per frame
	void Update ()
    {
		
	}

    public bool hasRemainingPattern()
    {
        // With a 3-entry array, indices 0 to 2 remain; once the index reaches 3 this returns
        // false.
        if(patternArrayIdx > patternArray.Length-1)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public int getNextPatternArray()
    {
        // Reads the current entry, then advances the index, so it throws past the end unless
        // hasRemainingPattern is checked first.
        return patternArray[patternArrayIdx++];
    }

    public void reset()
    {
        patternArrayIdx = 0;
    }

    public void show()
    {
        rdr.color = Color.white;
        rdr.sortingOrder = 2;
    }

    public void hide()
    {
        // Hiding paints the sprite black and puts it behind sorting order 0 instead of disabling
        // the renderer.
        rdr.color =Color.black;
        rdr.sortingOrder = -1;
    }

    public float Frequency
    {
    get
        {
            return frequency;
        }
    set
        {
            frequency = value;
        }
    }

    public int[] PatternArray
    {
        get
        {
            return patternArray;
        }

        set
        {
            patternArray = value;
        }
    }
}
