/*
 * Opens a webcam at startup and shows its live image as the main texture of a renderer's material.
 * Awake records the screen size, then OpenCameraDevice logs the devices it finds, prefers a
 * front-facing camera or falls back to the default one, and starts playback. Update reassigns the
 * texture whenever a new frame has arrived, and OnDestroy stops the capture.
 */
using UnityEngine;
using UnityEngine.Rendering;
using System;

public class TestCam : MonoBehaviour
{
    public Renderer renderer;
    
    /// <summary>
    /// Stays null if no device was opened, and is set back to null in OnDestroy. Update checks it
    /// every frame.
    /// </summary>
    public WebCamTexture webCamTexture { get; private set; }

    /// <summary>
    /// Read in Awake, and sent only as the requested capture size.
    /// </summary>
    private int width;
    private int height;

    private void Awake()
    {
        width = Screen.width;
        height = Screen.height;
        OpenCameraDevice();
    }

    private void Update()
    {
        // With no camera open, this logs an error on every frame.
        if (webCamTexture == null)
        {
            Debug.Log("ERROR: Camera not opened!");
            return;
        }
        if (webCamTexture.didUpdateThisFrame)
            UpdateCameraImage();
    }

    private void OnDestroy()
    {
        if (webCamTexture != null)
        {
            webCamTexture.Stop();
            webCamTexture = null;
        }
    }

    public void OpenCameraDevice()
    {
        String cameraDeviceName = null;
        Debug.Log("Webcam's available: ");
        foreach (WebCamDevice webcamDevice in WebCamTexture.devices)
        {
            Debug.Log("Name: " + webcamDevice.name);
            Debug.Log("isFrontFacing: " + webcamDevice.isFrontFacing);
            Resolution[] availableResolutions = webcamDevice.availableResolutions;
            if (availableResolutions != null)
            {
                foreach (Resolution availableResolution in availableResolutions)
                {
                    Debug.Log("\t" + availableResolution.ToString());
                }
            }
            // The loop stops at the first front-facing device, so devices listed after it are
            // neither logged nor chosen.
            if (webcamDevice.isFrontFacing)
            {
                cameraDeviceName = webcamDevice.name;
                break;
            }
        }

        if (WebCamTexture.devices.Length > 0)
        {
            if (cameraDeviceName != null)
            {
                // Requests the screen size at 1 frame per second. These are requested values
                // passed to the texture.
                webCamTexture = new WebCamTexture(cameraDeviceName, width, height, 1);
            }
            else
            {
                webCamTexture = new WebCamTexture(width, height, 1);
            }
            webCamTexture.Play();
        }

        // This is null here only when no capture devices exist.
        if (webCamTexture == null)
        {
            Debug.Log("Camera creation error!");
            return;
        }

        UpdateTexture();
        UpdateCameraImage();
    }

    private void UpdateCameraImage()
    {
        // Reading renderer.material gives this renderer its own material instance, so other
        // objects sharing the material are not changed.
        renderer.material.mainTexture = webCamTexture;
    }

    void UpdateTexture(){
    }
}
