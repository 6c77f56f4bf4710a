/*
 * Each IK pass pushes both foot targets half a unit below where the animation puts them, at full
 * weight. Start turns off foot stabilization and logs the Animator's foot settings.
 */
using UnityEngine;

public class IKCorrect : MonoBehaviour {
    private Animator anim;
	// Use this for initialization
	void Start () {
        anim = GetComponent<Animator>();
        anim.stabilizeFeet = false;
        Debug.Log(anim.avatar);
        Debug.Log(anim.feetPivotActive);
        Debug.Log(anim.gravityWeight);
        Debug.Log(anim.pivotPosition);
        Debug.Log(anim.pivotWeight);
        Debug.Log(anim.leftFeetBottomHeight);
	}
	
	// Update is called once per frame
	void Update () {
	}

    /// <summary>
    /// Called per layer during the IK pass. Weight 1 makes the shifted target fully replace the
    /// animated foot position.
    /// </summary>
    void OnAnimatorIK (int layer) {
        Vector3 leftPosition = anim.GetIKPosition(AvatarIKGoal.LeftFoot);
        Vector3 rightPosition = anim.GetIKPosition(AvatarIKGoal.RightFoot);
        Vector3 down = Vector3.down;
        anim.SetIKPosition(AvatarIKGoal.LeftFoot, leftPosition + down * 0.5f);
        anim.SetIKPosition(AvatarIKGoal.RightFoot, rightPosition + down * 0.5f);
        anim.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 1);
        anim.SetIKPositionWeight(AvatarIKGoal.RightFoot, 1);
    }
}
