using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using UnityEngine;
using System.Collections;
using System.Reflection;

public class SaveLoadManager : MonoBehaviour
{
    //Current Save Data
    public static SaveData data = new SaveData();

    //Current Save File Information
    string currentFilePath = "slot0.sav";

    public static SaveLoadManager Get() {
        GameObject go = GameObject.FindGameObjectWithTag("SaveLoadManager");
        if (go == null) {
            go = (GameObject)Instantiate(Resources.Load ("Prefabs/Utils/Managers/saveLoadManager"));
        }
        return go.GetComponent<SaveLoadManager>();
    }

    //Call Manually to Save
    public void Save()
    {
        Debug.Log("Default save");
        Save(currentFilePath, false);
    }

    /// <summary>
    //Manual Save Function, Call To Save At Defined File
    /// </summary>
    /// <param name="filePath"></param>
    public void
    Save(string filePath, bool saveImg)
    {
		// Lets the save data refresh its fields before it is serialized.
		data.PreSaveUpdate ();

        Debug.Log("Saving to " + filePath);
        //Create File, Overwriting Any Existing One
        Stream stream = File.Open(filePath, FileMode.Create);
        
        //Create Formatter, and Serialize to Stream
        var formatter = new BinaryFormatter();
        VersionDeserializationBinder deserializationBinder = new VersionDeserializationBinder();
        formatter.Binder = deserializationBinder;
        formatter.Serialize(stream, data);
        stream.Close();
        
        //Save Camera Screenshot As Image
        if (saveImg) {
            Texture2D sshot;
            GameObject cam = GameObject.FindGameObjectWithTag("MainCamera");
            // The screenshot is taken from the MainCamera's MouseCameraControl and written beside
            // the save, for example "slot0.sav.png".
            sshot = cam.GetComponent<MouseCameraControl>().screenShot;
            
            byte[] bytes = sshot.EncodeToPNG();
            string imgname = filePath + ".png";
            File.WriteAllBytes(imgname, bytes);
            Debug.Log(string.Format("Took screenshot to: {0}", imgname));
        }
    }

    /// <summary>
    ///  Call to Load
    /// </summary>
    public void Load()
    {
        Load(currentFilePath);
    }
    
    /// <summary>
    ///  Manual Load Function, Call to Load At Specified Location
    /// </summary>
    /// <param name="filePath"></param>
    public void Load(string filePath)
    {
		StartCoroutine(LoadFade(filePath));
    }

	IEnumerator LoadFade(string filePath) {
		//Ensure That Specified Save File Exists
		if (!LoadSaveDataOnly(filePath))
			yield break;

		// The data has already been replaced, so PostLoadUpdate runs against the loaded save once
		// the level finishes loading.
		StoryManager.Get().LoadLevel(SaveData.level, data.PostLoadUpdate);

		yield return null;
	}

	public void LoadLevel(string level) {
		StoryManager.Get().LoadLevel(level);
	}

	public bool LoadSaveDataOnly(string filePath) {
		if (File.Exists (filePath) == false)
			return false;

		//Open File
		Stream stream = File.Open (filePath, FileMode.Open);
        
        if(stream != null) {
            //Create Formatter, and Deserialize to SaveData
            var formatter = new BinaryFormatter();
            VersionDeserializationBinder deserializationBinder = new VersionDeserializationBinder();
            formatter.Binder = deserializationBinder;

            try {
                // The static data is replaced only on successful deserialization. On failure the
                // previous data is kept and false is returned.
                data = (SaveData)formatter.Deserialize(stream);
                stream.Close();
                return true;
                    
            } catch (System.Exception) {
                stream.Close();
                return false;
            }
        }
        return false;
	}
}

/// <summary>
/// Ignores the assembly recorded in the stream and resolves each type against the currently
/// executing assembly, so saves written by another build of the game still bind.
/// </summary>
public sealed class VersionDeserializationBinder : SerializationBinder
{ 
    public override Type BindToType( string assemblyName, string typeName )
    {
        if ( !string.IsNullOrEmpty( assemblyName ) && !string.IsNullOrEmpty( typeName ) ) 
        {
            Type typeToDeserialize = null; 
            
            assemblyName = Assembly.GetExecutingAssembly().FullName;

            // The following line of code returns the type. 
            typeToDeserialize = Type.GetType( String.Format( "{0}, {1}", typeName, assemblyName ));
            
            return typeToDeserialize; 
        } 
        
        // An empty assembly or type name resolves to null.
        return null; 
    } 
}
