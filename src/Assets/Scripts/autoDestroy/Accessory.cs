/*
 * Randomly dresses a character at Start: each accessory item rolls against its probability and, if
 * it passes, a copy is attached to the bone found by name and activated.
 */
using UnityEngine;

public class Accessory : MonoBehaviour {

    [System.Serializable]
    public class AccessoryItem {
        public string boneName;
        public GameObject gameObject;
        public float proba;
    }

    public AccessoryItem[] accessories;

	private void InitClothes(){
        foreach(AccessoryItem item in accessories)
        {
            // A proba of 0.3 passes about 30% of rolls, and 1 always passes.
            if(Random.Range(0f,1f) <= item.proba)
            {
                Transform t = Utils.FindTransform(this.transform,item.boneName);
                // Items without an object are skipped after the bone lookup.
                if(item.gameObject == null) continue;
                GameObject c = Utils.Instantiate(item.gameObject);
                Utils.SetBoneParent(c.transform,t.transform);
                c.SetActive(true);
            }
        }
		
    }

	void Start () {
        InitClothes();
    }
	
	// Update is called once per frame
	void Update () {
	}
}
