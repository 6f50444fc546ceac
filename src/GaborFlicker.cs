/*
 * Holds a pattern array and sprite sequences that another component steps through frame by frame
 * to draw a flickering stimulus on a given SpriteRenderer. It can also move the object to a fixed
 * left or right x position. frameCounter indexes the pattern array, and currSpriteIdx separately
 * indexes the sprites; reset clears both. The setSprite and setSpriteRenderer methods must be
 * called before the draw methods, and setSpriteReverse before drawSpriteReverse.
 */
using UnityEngine;

public class GaborFlicker : MonoBehaviour
{
    private int[] patternArray;
    private int frameCounter;
    private Sprite[] sprite;
    private Sprite[] spriteReverse;
    private int currSpriteIdx = 0;
    private SpriteRenderer renderer;
    // Use this for initialization
    void Start ()
    {
		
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
        // Returns the entry at frameCounter, then advances it, so also calling
        // incrementFrameCounter for the same frame would skip an entry.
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

    public void setSprite(Sprite [] sprite)
    {
        this.sprite = sprite;
    }

    public void setSpriteReverse(Sprite[] sprite)
    {
        this.spriteReverse = sprite;
    }

    public void setSpriteRenderer(SpriteRenderer renderer)
    {
        this.renderer = renderer;
    }

    public bool hasNextSprite()
    {
        // True while currSpriteIdx is a valid index; with 10 sprites that means 0 through 9.
        if(currSpriteIdx < sprite.Length)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    public Sprite getNextSprite()
    {
        return sprite[currSpriteIdx++];
    }

    public void incrementSpriteIndex()
    {
        currSpriteIdx = currSpriteIdx + 1;
    }

    public Sprite getBlankSprite()
    {
        // Treats the first sprite as the blank frame, whereas drawBlankSprite clears the renderer
        // to null.
        return sprite[0];
    }

    public void drawLastSprite()
    {
        renderer.sprite = sprite[sprite.Length - 1];
    }

    public void drawSprite(int spriteIdx)
    {
        renderer.sprite = sprite[spriteIdx];
    }

    public void drawSprite(int spriteIdx, Color c)
    {
        renderer.color = c;
        renderer.sprite = sprite[spriteIdx];
    }

    public void drawSprite()
    {
        renderer.sprite = sprite[currSpriteIdx];
    }

    public void drawSpriteReverse()
    {
        // Uses the forward array's index, so spriteReverse must have an entry at currSpriteIdx.
        renderer.sprite = spriteReverse[currSpriteIdx];
    }

    public void drawBlankSprite()
    {
        renderer.sprite = null;
    }

    public void reset()
    {
        currSpriteIdx = 0;
        frameCounter = 0;
    }

    public void showLeft()
    {
        Vector3 vec = this.gameObject.transform.position;
        // The left and right positions mirror each other around x = 0 in world units, and y and z
        // are kept.
        vec.x = -6.65f;
        this.gameObject.transform.position = vec;
    }

    public void showRight()
    {
        Vector3 vec = this.gameObject.transform.position;
        vec.x = 6.65f;
        this.gameObject.transform.position = vec;
    }
}
