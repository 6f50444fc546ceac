/*
 * Draws an on-screen label on each GUI pass with this object's position and scale and those of the
 * object named photosensor_patch, which is looked up once in Start. It also keeps a smoothed frame
 * time each Update.
 */
using UnityEngine;

public class PositionDisplay : MonoBehaviour
{
    private float deltaTime;
    private GameObject photosensorPatch;
	// Use this for initialization
	void Start ()
    {
        photosensorPatch = GameObject.Find("photosensor_patch");
	}
	
	// Update is called once per frame
	void Update () {
        // Exponential moving average of frame time that moves 10% toward each new value; from
        // 0.020 s, a 0.010 s frame gives 0.019 s.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    void OnGUI()
    {
        int w = Screen.width, h = Screen.height;
        GUIStyle style = new GUIStyle();
        Rect rect = new Rect(0, 0, w, h * 2 / 100);
        style.alignment = TextAnchor.UpperLeft;
        // Font size follows screen height through integer division; 4% of 1080 pixels gives 43.
        style.fontSize = h * 4 / 100;
        style.normal.textColor = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        float msec = deltaTime * 1000.0f;
        float fps = 1.0f / deltaTime;
        string text = string.Format("Pos: x: {0:0.00}, y: {1:0.00} \nScale: x: {2:0.00}, y: {3:0.00}\nPS: x:{4:0.00}\ny:{5:0.00}\nScale: x: {6:0.00}\ny: {7:0.00}"
            , this.gameObject.transform.position.x
            , this.gameObject.transform.position.y
            , this.gameObject.transform.localScale.x
            , this.gameObject.transform.localScale.y
            , photosensorPatch.transform.position.x
            , photosensorPatch.transform.position.y
            , photosensorPatch.transform.localScale.x
            , photosensorPatch.transform.localScale.y
);
        GUI.Label(rect, text, style);
    }
}
