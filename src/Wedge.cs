/*
 * Controls one pie wedge: it steps through an integer pattern array by index and shows the wedge
 * by colouring its Image white or hides it by colouring it black.
 */
using UnityEngine;
using UnityEngine.UI;

public class Wedge : MonoBehaviour
{
    private Image image;
    private float frequency;
    private int[] patternArray;
    private int patternArrayIdx;

    void Start ()
    {
    }
	

	void Update ()
    {
    }


    #region custom functions
    public bool hasRemainingPattern()
    {
        // False once the index has passed the last element.
        if(patternArrayIdx > (patternArray.Length - 1))
        {
            return false;
        }

        return true;
    }

    public int getCurrPatternArray()
    {
        // Reads the current element without moving the index, so repeated calls return the same
        // value.
        return patternArray[patternArrayIdx];
    }

    public int getNextPatternArray()
    {
        // Returns the element at the index, then advances it; index 0 returns element 0 and leaves
        // 1.
        return patternArray[patternArrayIdx++];
    }

    public void reset()
    {
        patternArrayIdx = 0;
    }

    public void show()
    {
        // Image must be assigned before show or hide is called.
        Image.color = Color.white;
    }

    public void hide()
    {
        Image.color = Color.black;
    }

    public Image Image
    {
        get
        {
            return image;
        }

        set
        {
            image = value;
        }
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
    #endregion
}
