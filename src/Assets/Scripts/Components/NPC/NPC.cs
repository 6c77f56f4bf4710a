/*
 * Picks an opening dialog key for an NPC from its npcName, the name of its parent object, the
 * current level and save-game progress, and turns the NPC toward the player while a dialog runs.
 * Start caches the player, the child Animator and the rest rotation. Update drops the speaking
 * state whenever the game is not in Dialog, eases the rotation toward the player or back to rest,
 * and once per period rolls random animator booleans. SpeakToPlayer and StopSpeakToPlayer switch
 * player tracking and the IsSpeaking animation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class NPC : MonoBehaviour {
	private GameObject player;
	/// <summary>
	/// Set by SpeakToPlayer (only if enableTrackPlayer) and cleared by StopSpeakToPlayer, which
	/// Update calls every frame outside the Dialog state.
	/// </summary>
	private bool trackingPlayer;

	/// <summary>
	/// Rest rotation the NPC eases back to; call ReInitOrientation again after moving or turning
	/// the NPC so it returns to the new pose.
	/// </summary>
	private Quaternion initOrientation;
	private Quaternion goalOrientation;

	private Animator animator;
	public bool enableSpeakAnim;

	private float lastTransitionTime;

	[Serializable]
	public class PossibleTransition {
		public string transitionParam;
		public float proba;
	}

	public string npcName = string.Empty;
	public bool enableTrackPlayer = true;

	public List<PossibleTransition> transitions = new List<PossibleTransition>();
	/// <summary>
	/// Seconds between two rolls of the random transitions.
	/// </summary>
	private float periodTransitions = 1f;

	// Use this for initialization
	void Init() {
		// Update calls Init again while no player is found, which also resets the transition
		// timer.
		player = GameObject.FindGameObjectWithTag("Player");
		animator = GetComponentInChildren<Animator>();
		lastTransitionTime = Time.time;
	}

	void Start() {
		Init();
		ReInitOrientation();
	}

	public void ReInitOrientation() {
		initOrientation = transform.rotation;
	}

	/// <summary>
	/// False for names not handled below, for reno under a parent on neither island, and for
	/// masterJosh in a Tutorial level.
	/// </summary>
	public bool IsSpeakable() {
		return GetStartDialogKey() != string.Empty;
	}

	/// <summary>
	/// Most branches return a first-time key while that key is absent from SaveData.dialogs and a
	/// follow-up key afterwards, so the dialog player is expected to record played keys there.
	/// </summary>
	string GetStartDialogKey() {
		if (npcName == "reno") {
			// Needs a parent transform; for reno the parent's name selects the island.
			if (transform.parent.name.Contains("zephyrIsland")) {
				if (!SaveData.dialogs.ContainsKey("renoHeroHomeStart")) {
					return "renoHeroHomeStart";
				} else {
					return "renoHeroHomeStart2";
				}
			} else if (transform.parent.name.Contains("eagleIsland")) {
				// Finding the griffon egg takes priority over whether the island intro was already
				// heard.
				if (SaveData.story.ContainsKey("griffonEggFound")) {
					return "WellDone";
				} else if (!SaveData.dialogs.ContainsKey("renoEagleIslandStart")) {
					return "renoEagleIslandStart";
				} else {
					return "renoEagleIsland2";
				}
			}
		} else if (npcName == "tal") {
            if (!SaveData.hero.IsMissionComplete("theEgg"))
            {
				return "talBrokenPontoon";
			} else {
				return "talDefault";
			}
		} else if (npcName == "terry") {			
			if (!SaveData.dialogs.ContainsKey("earthIslandPostIntro")) {
				return "earthIslandPostIntro";
			} else {
                return "earthIslandPost";
			}
		} else if(npcName == "masterJosh") {
			if (Utils.GetCurrentLevel().Contains("Tutorial")) {
				return string.Empty;
			}
			if (Utils.GetCurrentLevel().Contains("dungeon")) {
				return "masterJoshNothing";
			}

			if (!SaveData.hero.items[(int)ItemName.Bo].enabled) {
				return "masterJoshTutorialSelect";
			} else {
				return "masterJoshNoMoreToLearn";
			}
		} else if(npcName == "iris") {
				return "irisStart";
		} else if(npcName == "lia") {
			if (!SaveData.hero.IsMissionComplete("thePirateWarehouse")) {
				if (!SaveData.dialogs.ContainsKey("liaThanks")) {
					return "liaThanks";
				} else {
					return "liaWorking";
				}
			} else {
				// After the warehouse mission the belt is offered once, folded into the thanks if
				// liaThanks was never heard.
				if (!SaveData.dialogs.ContainsKey("liaBelt1") && !SaveData.dialogs.ContainsKey("liaThanksAndBelt")) {
					if (!SaveData.dialogs.ContainsKey("liaThanks")) {
						return "liaThanksAndBelt";
					} else {
						return "liaBelt1";
					}
				} else {
					if (!SaveData.inventory.ContainsKey("silkBelt")) {
						return "liaWaitBelt";
					} else {
						return "liaThanksBelt";
					}
				}
			}
		} else if(npcName == "garance") {
			// Mirrors lia's belt state: garance1 until either belt dialog has been heard.
			if (!SaveData.dialogs.ContainsKey("liaBelt1") && !SaveData.dialogs.ContainsKey("liaThanksAndBelt")) {
				return "garance1";
			} else {
				if (!SaveData.inventory.ContainsKey("silkBelt")) {
					return "garanceSellBelt";
				} else {
					if (!SaveData.dialogs.ContainsKey("liaThanksBelt")) {
						return "garanceHopeBeltOK";
					} else {
						return "garanceHeard";
					}
				}
			}
		} else if(npcName == "oldFisherman") {
			// The turtle counts only from a value of 4 upward.
			bool isTurtleOk = SaveData.animals.ContainsKey("turtle") && SaveData.animals["turtle"] >= 4;
			bool isMapOk = SaveData.inventory.ContainsKey("pirateBankMap");
			
			// && binds tighter than ||, so oldFisherman1 plays first even if the map and turtle
			// are already done.
			if (!isMapOk && !isTurtleOk || !SaveData.dialogs.ContainsKey("oldFisherman1")) {
				if (!SaveData.dialogs.ContainsKey("oldFisherman1")) {
					return "oldFisherman1";
				} else {
					return "oldFishermanWaiting";
				}
			} else if (isMapOk && !isTurtleOk) {
				if (!SaveData.dialogs.ContainsKey("oldFishermanMapOK")) {
					return "oldFishermanMapOK";
				} else {
					return "oldFishermanMapOKWaiting";
				}
			} else if (!isMapOk && isTurtleOk) {
				if (!SaveData.dialogs.ContainsKey("oldFishermanTurtleOK")) {
					return "oldFishermanTurtleOK";
				} else {
					return "oldFishermanTurtleOKWaiting";
				}
			} else {
				if (!SaveData.dialogs.ContainsKey("oldFishermanTurtleMapOK")) {
					return "oldFishermanTurtleMapOK";
				} else {
					return "oldFishermanTurtleMapOKWaiting";
				}
			}
		} else if (npcName == "constructionPanel") {
			return "constructionPanel";
		} else if (npcName == "rodrig") {
			if (!SaveData.dialogs.ContainsKey("rodrig0")) {
				return "rodrig0";
			} else {
				return "rodrigBack";
			}
		}
		
		return string.Empty;
	}

	public void Speak() {
		// Passes the key even when it is empty; check IsSpeakable first.
		MasterManager.GetDialogPlayer().Play(GetStartDialogKey());
	}

	public void SpeakToPlayer() {
		trackingPlayer = enableTrackPlayer;

		if (animator != null && enableSpeakAnim) {
			animator.SetBool("IsSpeaking", true);
		}
	}	

	public void StopSpeakToPlayer() {
		trackingPlayer = false;

		if (animator != null && enableSpeakAnim) {
			animator.SetBool("IsSpeaking", false);
		}
	}
	
	// Update is called once per frame
	void Update () {
		if (GameManager.GetInGameState() != GameManager.InGameState.Dialog) {
			StopSpeakToPlayer();
		}

		if (!player) {
			Init();
		}
		if (!player) {
			return;
		}

		if (trackingPlayer) {
			Vector3 dir = player.transform.position - transform.position;
			// Drops the vertical part so the NPC only turns around its vertical axis.
			dir = new Vector3(dir.x, 0f, dir.z).normalized;

			goalOrientation.SetLookRotation(dir);
		} else {
			goalOrientation = initOrientation;
		}
		// Each frame covers 10% of the remaining angle, so the turn speed depends on frame rate.
		transform.rotation = Quaternion.Slerp(transform.rotation, goalOrientation, 0.1f);

		// Update transition params
		if (Time.time > lastTransitionTime + periodTransitions) {
			foreach(PossibleTransition pT in transitions) {
				float r = UnityEngine.Random.Range(0f, 1f);
				// Every parameter is reset, then set true when r is at most proba, so a proba of 1
				// keeps it on each roll.
				animator.SetBool(pT.transitionParam, false);
				if (r <= pT.proba) {
					animator.SetBool(pT.transitionParam, true);
				}
			}
			
			lastTransitionTime = Time.time;
		}
	}
}
