/*
 * Once at start, shifts this object's local Y by current language, keeping X and zeroing Z.
 */
using UnityEngine;

public class ChatTitleSwitch : MonoBehaviour {

    void Start()
    {
        // An exact, case-sensitive match; every other language value gets -23.
        if(Localization.instance.currentLanguage == "English") {
            transform.localPosition = new Vector3(transform.localPosition.x, -28, 0);
        } else {
            transform.localPosition = new Vector3(transform.localPosition.x, -23, 0);
        }
    }
}
