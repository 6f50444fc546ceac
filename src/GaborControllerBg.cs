/*
 * Loads a background sprite from Resources in Start and puts it on, or takes it off, the object's
 * SpriteRenderer. If show is called before Start has run, it assigns null.
 */
using UnityEngine;

public class GaborControllerBg : MonoBehaviour {

    private Sprite bg;
    public GaborControllerBg gaborBg;

    private string GABOR_RESOURCE_FOLDER = "gabor-gaussian";
	// Use this for initialization
	void Start ()
    {
        // The path is relative to a Resources folder and leaves out the file extension.
        bg = Resources.Load<Sprite>(GABOR_RESOURCE_FOLDER + "/gabor-gaussian-128-128-128-bg");
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    public void show()
    {
        this.gameObject.GetComponent<SpriteRenderer>().sprite = bg;
    }

    public void hide()
    {
        this.gameObject.GetComponent<SpriteRenderer>().sprite = null;
    }
}
