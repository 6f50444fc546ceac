/*
 * Sends random test data over Lab Streaming Layer. Start opens an outlet for an 8-channel float32
 * stream declared at 100 Hz, and Update pushes one sample on every 60th frame, starting with the
 * first.
 */
using UnityEngine;
using LSL;

public class LSLTest : MonoBehaviour {

    liblsl.StreamOutlet outlet;

    // Use this for initialization
    void Start ()
    {
        Debug.Log("Staring LSL...");
        liblsl.StreamInfo inf = new liblsl.StreamInfo("UnityStream", "EEG", 8, 100, liblsl.channel_format_t.cf_float32, "sddsfsdf");
        outlet = new liblsl.StreamOutlet(inf);
    }

    int frameCounter = 0;
    public void Write ()
    {
        float[] testing = new float[8];
        Debug.Log("Writing event to LSL stream...");
        for (int i = 0; i < testing.Length; i++)
        {
            // The int overload of Random.Range returns whole numbers from -100 to 99.
            testing[i] = Random.Range(-100, 100);
        }
        outlet.push_sample(testing);
    }
    
    void Update()
    {

        if ((frameCounter++ % 60) == 0)
        {
            Write();
        }
        
    }
}
