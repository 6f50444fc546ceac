/*
 * Controls one digit stimulus: it holds an integer pattern array with a read index and shows or
 * hides the digit by enabling its Renderer.
 */
using UnityEngine;
using UnityEngine.UI;

public class Number : MonoBehaviour
{
    private Image image;
    private float frequency;
    private int[] patternArray;
    private int patternArrayIdx;

    private Renderer rdr;

    public void Init()
    {
        // Show and hide use this cached Renderer, so Init must run before either.
        rdr = GetComponent<Renderer>();
    }

    public bool hasRemainingPattern()
    {
        // False once the index has passed the last element; a pattern array that was never set
        // throws here.
        if (patternArrayIdx > (patternArray.Length - 1))
        {
            return false;
        }

        return true;
    }

    public int getNextPatternArray()
    {
        // Returns the element at the index, then advances it, e.g. index 0 returns element 0 and
        // leaves 1; callers check hasRemainingPattern first.
        return patternArray[patternArrayIdx++];
    }

    public void reset()
    {
        patternArrayIdx = 0;
    }

    public void show()
    {
        rdr.enabled = true;
    }

    public void hide()
    {
        rdr.enabled = false;
    }

    public int getPatternArrayIndex()
    {
        return patternArrayIdx;
    }

    public void setPositionOffset(float xPosOffset, float yPosOffset)
    {
        Vector3 pos = transform.localPosition;
        // Adds the offsets to the local position; the two-argument Vector3 sets z to 0.
        transform.localPosition = new Vector3(pos.x + xPosOffset, pos.y + yPosOffset);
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

    public Vector3 Position
    {
        get
        {
            return transform.localPosition;
        }

        set
        {
            transform.localPosition = value;
        }
    }
}
