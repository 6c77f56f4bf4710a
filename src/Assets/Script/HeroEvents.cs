/*
 * Relays calls to the MainCharacterControl on this object's top parent, which Start looks up once.
 */
using UnityEngine;

public class HeroEvents : MonoBehaviour {
    private MainCharacterControl heroControl;
	// Use this for initialization
	void Start () {
        // The methods below depend on this lookup having run first.
        heroControl = Utils.GetTopParent(gameObject).GetComponent<MainCharacterControl>();
	}
	private void GetBackBo () {
        heroControl.GetBackBo();
    }
	private void EndSlash () {
        heroControl.EndSlash();
    }
}
