/*
 * Places an origin object at the negated position of this object and saves it in PlayerPrefs so
 * Start can restore it; keys that were never saved read as 0.
 */
using UnityEngine;

public class SetViveOrigin : MonoBehaviour
{
    
    public GameObject origin;
    // Start is called before the first frame update
    void Start()
    {
        origin.transform.position = new Vector3(PlayerPrefs.GetFloat("originX"), PlayerPrefs.GetFloat("originY"), PlayerPrefs.GetFloat("originZ"));
    }

    public void SetOriginButton()
    {
        // Example: this object at (2, 1, -3) puts the origin at (-2, -1, 3).
        origin.transform.position = new Vector3(this.transform.position.x * -1, this.transform.position.y * -1, this.transform.position.z * -1);
        PlayerPrefs.SetFloat("originX",origin.transform.position.x);
        PlayerPrefs.SetFloat("originY", origin.transform.position.y);
        PlayerPrefs.SetFloat("originZ", origin.transform.position.z);
    }
    public void ResetOriginButton()
    {
        origin.transform.position = new Vector3(0, 0,0);
    }
}
