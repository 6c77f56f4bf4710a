/*
 * Reads a tab-separated dialog table into rows keyed by their first column. The columns are
 * character, line key, answers, quits, actions, conditions and an optional camera. SetCurrentKey
 * moves to a row and rebuilds parallel per-answer lists: next key, answer key, quit flag, action
 * and condition. GetAnswerCondition filters these into activatedAnswers. Next reads the chosen
 * answer's quit flag and then follows its next key. LoadFromString sets currentKey but does not
 * parse answers, so the answer lists stay empty until SetCurrentKey runs.
 */
using UnityEngine;
using System.Collections.Generic; 

public class Dialog  {	
	private Dictionary<string,List<string>> dialog = new Dictionary<string, List<string>>();
	
	private string currentKey;

	private List<string> answerKeys = new List<string> ();
	private List<string> answerNexts = new List<string> ();
	private List<string> answerActions = new List<string> ();
	private List<string> answerQuits = new List<string> ();
	private List<string> answerConditions = new List<string> ();

    private List<int> activatedAnswers = new List<int>();

    private string firstKey; 

	public Dialog() {
	}
    	
	public void LoadFromString(string dialogString) {
		List<string> lines = new List<string>(dialogString.Split(new char[]{'\n'}));
		// The first line is dropped as a header row.
		lines.RemoveAt(0);
		foreach(string line in lines) {
			string[] splitLine = line.Split(new char[]{'\t'});
			string key = splitLine[0];
			List<string> values =new List<string>(splitLine);
			values.RemoveAt(0);
			// Spaces are removed only from the key, character and line key; the later columns keep
			// them because answers, actions and conditions are space-separated.
			key = key.Replace(" ",string.Empty);
			for(int i=0; i<2 && i<values.Count; i++) {
				values[i] = values[i].Replace(" ",string.Empty);
			}			
			// Blank lines are skipped silently; for a duplicate key the first row is kept and an
			// error is logged.
			if(!dialog.ContainsKey(key) && key!=string.Empty) {
				dialog.Add (key, values);
			} else if(key!=string.Empty) {
				Debug.LogError ("Dialog key already exists : "+key);
			}
		}
        // Takes the first key the dictionary enumerates; with no non-blank rows this indexing
        // throws.
        firstKey = new List<string>(dialog.Keys)[0]; 
		currentKey = firstKey;
    }

    /// <summary>
    /// Returns each distinct column-0 value once, in the order first seen.
    /// </summary>
    public List<string> GetAllCharacterKeys()
    {
        List<string> characterKeys = new List<string>();

        List<string> keys = new List<string>(dialog.Keys);

        foreach(string key in keys)
        {
            string characterKey = dialog[key][0];
            if(!characterKeys.Contains(characterKey))
            {
                characterKeys.Add(characterKey);
            }
        }

        return characterKeys;
    }

    public string GetFirstKey() {
        return firstKey;
    }

	public string GetCurrentKey() {
		return currentKey;
	}
	
	public string GetCharacter() {		
		if(dialog.ContainsKey(currentKey)) {
            // The character "terry" is shown as a different character depending on the current
            // level name.
            if (dialog[currentKey][0] == "terry")
            {
                string level = Utils.GetCurrentLevel();
                if (level == "thiefGuild")
                {
                    return "eddy";
                } else if (level == "pirateWarehouse")
                {
                    return "garry";
                } else if (level == "aqualums")
                {
                    return "barry";
                }
            }
            return dialog[currentKey] [0];
		} else
			return string.Empty;
	}
	
	public string GetLineKey() {
		if(dialog.ContainsKey (currentKey)) {
			return dialog[currentKey] [1];
		} else
			return string.Empty;
	}

	public string GetCameraKey() {
		// The camera column is optional, so rows with fewer than seven columns yield an empty
		// string.
		if(dialog.ContainsKey (currentKey) && dialog[currentKey].Count >= 7) {
			return dialog[currentKey] [6];
		} else
			return string.Empty;
	}
			
	public void SetCurrentKey(string newKey) {
		// An empty or unknown key leaves currentKey and the answer lists as they were.
		if(newKey!=string.Empty && dialog.ContainsKey (newKey)) {
			currentKey = newKey;
			ParseAnswers();			
		}
		Debug.Log ("current Key "+currentKey);		
	}

	/// <summary>
	/// A condition is space-separated "type name" pairs, and all of them must hold; e.g. "story a
	/// inventory b" is true only when both entries exist. An empty condition, or an index past the
	/// list, counts as true; an unknown type counts as false.
	/// </summary>
	private bool GetAnswerCondition(int nb) {

        Debug.Log("test condition " + nb + " " + answerConditions.Count);
		if(nb>=answerConditions.Count) {
			return true;
		}
		
		string[] conditions = answerConditions[nb].Split(new char[]{' '});
		bool active = true;		
		for(int i=0; i<conditions.Length; i=i+2) {
			bool result = false;
			if(conditions[i]==string.Empty) {
				result = true;
			} else if(conditions[i]=="story") {
				result = SaveData.story.ContainsKey(conditions[i+1]);
			} else if(conditions[i]=="dialog") {
				result = SaveData.dialogs.ContainsKey(conditions[i+1]);
			} else if(conditions[i]=="inventory") {
				result = SaveData.inventory.ContainsKey(conditions[i+1]);
			} else if(conditions[i]=="mission") {
				result = SaveData.hero.IsMissionEnabled(conditions[i+1]);
			} else if(conditions[i]=="missioncomplete") {
				result = SaveData.hero.IsMissionComplete(conditions[i+1]);
			}
			active = active && result;			
		}		
		return active;
	}

	private void ParseAnswers() {

		answerActions.Clear ();
		answerNexts.Clear ();
		answerKeys.Clear ();
		answerQuits.Clear ();
		answerConditions.Clear ();
        activatedAnswers.Clear();

        // Each '|'-separated answer is "nextKey answerKey".
        string[] contents = dialog[currentKey][2].Split(new char[]{'|'});

        // The single word "special" means the answers are built in code instead of from the table.
        if (contents.Length == 1 && contents[0] == "special")
        {
            SpecialParseAnswers();

            for (int i = 0; i < answerKeys.Count; i++)
            {
                if (GetAnswerCondition(i))
                {
                    activatedAnswers.Add(i);
                }
            }
            Debug.Log("Special Parse activeAnswer " + activatedAnswers.Count);
            activatedAnswers.ForEach(delegate(int i)
            {
                Debug.Log(i);
            });
            return;
        }
		foreach(string content in contents) {		
			Debug.Log ("parse answer "+content);
			string[] parts = content.Split(new char[]{' '},System.StringSplitOptions.RemoveEmptyEntries);
			if(parts.Length==1) {
				// A lone token in the only answer is a next key with no answer text; a lone token
				// among several answers is an answer key with no next key.
				if(contents.Length==1) {
					answerNexts.Add(parts[0]);
					answerKeys.Add(string.Empty);
				} else {
					Debug.LogError("Only Key Answer");
					answerNexts.Add(string.Empty);
					answerKeys.Add(parts[0]);
				}
			} else if(parts.Length==2) {
				answerNexts.Add(parts[0]);
				answerKeys.Add(parts[1]);
			}			
		}
			
		// Quits, actions and conditions line up by index with the answers parsed above.
		answerQuits =  new List<string>(dialog[currentKey][3].Split (new char[]{'|'}));
		answerActions = new List<string>(dialog[currentKey][4].Split (new char[]{'|'}));	
		answerConditions = new List<string>(dialog[currentKey][5].Split (new char[]{'|'}));

		// Uses the answer count from the table; e.g. answers "a x|b y" with conditions "|story s"
		// activate 0 always and 1 only if story holds s.
		for(int i=0; i<contents.Length; i++) {
			if(GetAnswerCondition(i)) {
				activatedAnswers.Add(i);
			}
		}
        Debug.Log("Parse activeAnswer ");
        activatedAnswers.ForEach(delegate(int i)
        {
            Debug.Log(i);
        });
    }

    /// <summary>
    /// For post keys, it adds a travel answer for each allowed destination other than the current
    /// level, plus a "noWhere" answer that moves to a goodbye line. For masterJoshTutorialSelect,
    /// it offers at most one tutorial, the first not yet done in the order Bo, swim, slingshot,
    /// plus "nothing". The "X" quit ends the dialog, and each action is a space-separated command
    /// string. All conditions are empty, so every generated answer is activated.
    /// </summary>
    private void SpecialParseAnswers()
    {

        string level = Utils.GetCurrentLevel();
        if(GetCurrentKey().Contains("earthIslandPost"))
        {
            if (level != "thiefGuild")
            {
                answerKeys.Add("thiefGuild");
                answerNexts.Add(string.Empty);
                answerQuits.Add("X");
                answerActions.Add("Money -2 LoadLevelFrom thiefGuild earthShipPost");
                answerConditions.Add(string.Empty);
            }
            if(level != "zephyrIsland")
            {
                answerKeys.Add("zephyrIsland");
                answerNexts.Add(string.Empty);
                answerQuits.Add("X");
                answerActions.Add("Money -2 LoadLevel zephyrIsland");
                answerConditions.Add(string.Empty);
            }
            if(level != "pirateWarehouse" && SaveData.hero.IsMissionEnabled("thePirateWarehouse"))
            {
                answerKeys.Add("pirateWarehouse");
                answerNexts.Add(string.Empty);
                answerQuits.Add("X");
                answerActions.Add("Money -2 LoadLevel pirateWarehouse");
                answerConditions.Add(string.Empty);
            }
            answerKeys.Add("noWhere");
            answerNexts.Add("earthIslandPostBye");
            answerQuits.Add(string.Empty);
            answerActions.Add(string.Empty);
            answerConditions.Add(string.Empty);
        }
        if (GetCurrentKey() == "masterJoshTutorialSelect")
        {
            if (!SaveData.hero.items[(int)ItemName.Bo].enabled)
            {
                answerKeys.Add("tutorialBo");
                answerNexts.Add("tutorialBoGo");
                answerQuits.Add(string.Empty);
                answerActions.Add("Money -30 Story tutorialBoToDo");
                answerConditions.Add(string.Empty);
            } else if(!SaveData.hero.swimEnabled)
            {
                answerKeys.Add("tutorialSwim");
                answerNexts.Add(string.Empty);
                answerQuits.Add("X");
                answerActions.Add("Money -30 Story tutorialSwimToDo LoadLevel thiefGuild");
                answerConditions.Add(string.Empty);
            }
            else if(!SaveData.story.ContainsKey("tutorialSlingshotDone"))
            {
                answerKeys.Add("tutorialSlingshot");
                answerNexts.Add(string.Empty);
                answerQuits.Add("X");
                answerActions.Add("Money -30 Story tutorialSlingshotToDo LoadLevel thiefGuild");
                answerConditions.Add(string.Empty);
            }
            answerKeys.Add("nothing");
            answerNexts.Add(string.Empty);
            answerQuits.Add("X");
            answerActions.Add(string.Empty);
            answerConditions.Add(string.Empty);
        }
 	}
		
	/// <summary>
	/// Counts every answer, including inactive ones; use GetActivatedAnswerIndices for the ones
	/// that can be chosen.
	/// </summary>
	public int GetAnswersCount() {
		return answerKeys.Count;
	}

	public string GetAnswerKey(int nb) {
		if(nb<answerKeys.Count) {
			return answerKeys[nb];
		} else
			return string.Empty;
	}

	public string GetAnswerNext(int nb) {
		if(nb<answerNexts.Count) {
			return answerNexts[nb];
		} else
			return string.Empty;
	}

	public string GetAnswerAction(int nb) {
		if(nb<answerActions.Count) {
			return answerActions[nb];
		} else
			return string.Empty;
	}

	public string GetAnswerQuits(int nb) {
		if(nb<answerQuits.Count) {
			return answerQuits[nb];
		} else
			return string.Empty;
	}

	/// <summary>
	/// Returns the internal list itself, which ParseAnswers clears and refills on each key change.
	/// </summary>
	public List<int> GetActivatedAnswerIndices() {
		return activatedAnswers;
	}

    public string GetAction()
    {
        return GetAction(0);
    }

	public string GetAction(int n) {		 
		if(dialog.ContainsKey(currentKey)) {
			return GetAnswerAction(n);
		} else
			return string.Empty;
	}
	
	public bool IsLastDialog() {
        return IsLastDialog(0);
    }

    /// <summary>
    /// A non-empty quit value means the dialog ends after this answer; an unknown current key
    /// counts as finished.
    /// </summary>
    public bool IsLastDialog(int n)
    {
        if (dialog.ContainsKey(currentKey))
        {
            return GetAnswerQuits(n) != string.Empty;
        }
        else
            return true;
    }

    public bool Next(int answer)
    {
        Debug.Log("Dialog Next " + answer);
        // The end flag is read before SetCurrentKey replaces the answer lists; e.g. an answer with
        // quit "X" and an empty next key returns false and leaves the key unchanged.
        bool nextDialog = !IsLastDialog(answer);

        SetCurrentKey(GetAnswerNext(answer));
        Debug.Log("Dialog Next returns : " + nextDialog);
        return nextDialog;
	}


}
