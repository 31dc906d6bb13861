/*
 * Sets a page bullet's animator once at start to its active or inactive state from isActive,
 * resetting the opposite trigger so that one does not fire later.
 */
using UnityEngine;

public class TalePageBulletControls : MonoBehaviour {

    /*  Properties  */
    public bool isActive;
    public int pageId;


    /*************/
    /*  MANAGER  */
    /*************/

	void Start () {
        if (this.isActive) {
            this.GetComponent<Animator>().ResetTrigger("Deactivate");
            this.GetComponent<Animator>().SetTrigger("Activate");
        } else {
            this.GetComponent<Animator>().ResetTrigger("Activate");
            this.GetComponent<Animator>().SetTrigger("Deactivate");
        }
	}
}
