using UnityEngine;

public class EnableDisableOnClickC : MonoBehaviour {
    public GameObject go;

    // Update is called once per frame
    void Update () {
        if(Input.GetMouseButtonDown(0)) {
            // Flips the object's own flag; activeSelf ignores whether a parent is inactive.
            go.SetActive(!go.activeSelf);
        }
    }
}
