using UnityEngine;

public class PeripheralTarget : MonoBehaviour
{
    private SpriteRenderer rdr;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void Init()
    {
        // This must run before show or hide, because rdr is null until it does.
        rdr = this.gameObject.GetComponent<SpriteRenderer>();
    }

    public void show()
    {
        rdr.color = Color.white;
        rdr.sortingOrder = 2;
    }

    public void hide()
    {
        rdr.color = Color.black;
        rdr.sortingOrder = -1;
    }

    public void SetPosition(Vector3 position)
    {
        // This sets the local position only and does not update the Position property, which is
        // stored separately.
        this.transform.localPosition = position;
    }

    /// <summary>
    /// This is an independent auto-property that does not read or move the transform.
    /// </summary>
    public Vector3 Position { get; set; }
}
