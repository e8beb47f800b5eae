/*
 * On a click message, calls a named method with one string argument on each configured target
 * GameObject, optionally activating inactive targets first. Clicks are ignored while onClickFlag
 * is false.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// TouchMessage
/// </summary>
public class TouchMessage : MonoBehaviour 
{
    public List < SendObject > sendObjects;
    public string nextSceneName;
    public bool nextSceneSame;
    public bool sendObjectActivate = true;
    public bool playSound = true;
    public bool onClickFlag = true;
    
    /// <summary>
    /// Start method.
    /// </summary>
    private void Start()
    {
    }

    /// <summary>
    /// Update method.
    /// </summary>
    private void Update()
    {
    }
    
    /// <summary>
    /// Called when... on click.
    /// </summary>
    private void OnClick()
    {
        // sendObjects must be assigned, because Count is read without a null check. Entries with a
        // null target are skipped and the loop continues.
        if(onClickFlag == true)
        {
            for (int i = 0; i < sendObjects.Count; i++) 
            {
                if(sendObjects[i].sendObject != null)
                {
                    // Activation happens before SendMessage, so the target is active when the
                    // message goes out; a target that is already active is left alone.
                    if(sendObjectActivate == true)
                    {
                        if(sendObjects[i].sendObject.activeSelf == false)
                        {
                            sendObjects[i].sendObject.SetActive(true);
                        }
                    }
                    
                    // DontRequireReceiver stops a missing method from raising an error, and the
                    // empty catch keeps one failing target from halting the remaining entries.
                    try
                    {
                        sendObjects[i].sendObject.SendMessage(sendObjects[i].methodName, sendObjects[i].stringParam, SendMessageOptions.DontRequireReceiver);
                    }
                    catch
                    {

                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Serializable send object
    /// </summary>
    [System.Serializable]
    public class SendObject
    {
        public GameObject sendObject;
        public string methodName;
        public string stringParam;
        
        public SendObject(GameObject sendObject, string methodName, string stringParam)
        {
            this.sendObject = sendObject;
            this.methodName = methodName;
            this.stringParam = stringParam;
        }

        public SendObject()
        {
        }
    }
}
