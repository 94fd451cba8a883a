/*
 * Fills a UI Dropdown with microphone device names at start. Whenever the selected index differs
 * from the controller's InputDevice, it restarts the controller's microphone on the selected
 * device.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;


    public class UI_devices_dropdown_list : MonoBehaviour {

        private List<string> getDeviceList  = new List<string>();
        [SerializeField]
        AS.MicControl.MicControlC getController;
        
        void Start () {
            //Clear Dropdown
            this.transform.GetComponent<Dropdown>().ClearOptions();
            
            //Get available device List
            foreach (string device in Microphone.devices)
                getDeviceList.Add(device);
            //Add device list to dropdown
            this.transform.GetComponent<Dropdown>().AddOptions(getDeviceList);
        }
        
        void Update () {
            // Until a controller is assigned, this logs an error every frame.
            if (getController == null)
                Debug.LogError("No controller set");
            else if (this.transform.GetComponent<Dropdown>().value != getController.InputDevice) {
                // The microphone is stopped before the index changes and initialized after it, so
                // capture restarts on the newly selected device.
                getController.StopMicrophone();
                getController.InputDevice = this.transform.GetComponent<Dropdown>().value;
                getController.InitMic();
            }
            
        }
    }
