using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DorreRel
{
/// <summary>
/// A class to manage the different grid layout structures depending on the number of active users in a room
/// Also handles re-parenting selfie frame
/// </summary>
public class PlayerLayoutsController : MonoBehaviour
{
    public static PlayerLayoutsController instance;
    public Canvas canvas;
    public Transform overlayCanvas;
    public Transform selfieContainer;
    public Transform selfieStreams; // holds selfie rooms depending on self + other users

    public GameObject selfieCamera;
    public GameObject selfiePushFrame;

    public Transform toolBar;

    [SerializeField]
    private GameObject _selfie;

    private DorreRelRoom _dorreRelRoom;

    void Start()
    {
        instance = this;

        _selfie = selfiePushFrame;

        _dorreRelRoom = GetComponent<DorreRelRoom>();

        // must be set before rearranging layouts
        setLayoutsDimensions();
    }

    private void setLayoutsDimensions()
    {
        //3 - 2 users
        //case 2
        selfieStreams.transform.GetChild(0).transform.GetChild(0).transform.GetComponent<RectTransform>().sizeDelta = new Vector2(canvas.GetComponent<RectTransform>().rect.width, canvas.GetComponent<RectTransform>().rect.height / 2);
        selfieStreams.transform.GetChild(0).transform.GetChild(0).transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -canvas.GetComponent<RectTransform>().rect.height / 4);

        selfieStreams.transform.GetChild(0).transform.GetChild(1).transform.GetComponent<RectTransform>().sizeDelta = new Vector2(canvas.GetComponent<RectTransform>().rect.width, canvas.GetComponent<RectTransform>().rect.height / 2);
        selfieStreams.transform.GetChild(0).transform.GetChild(1).transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, canvas.GetComponent<RectTransform>().rect.height / 4);

        //3 - 3 users
        //case 3
        selfieStreams.transform.GetChild(1).transform.GetChild(0).transform.GetComponent<RectTransform>().sizeDelta = new Vector2(canvas.GetComponent<RectTransform>().rect.width, canvas.GetComponent<RectTransform>().rect.height / 2);
        selfieStreams.transform.GetChild(1).transform.GetChild(0).transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -canvas.GetComponent<RectTransform>().rect.height / 4);

        selfieStreams.transform.GetChild(1).transform.GetChild(1).transform.GetComponent<RectTransform>().sizeDelta = new Vector2(canvas.GetComponent<RectTransform>().rect.width / 2, canvas.GetComponent<RectTransform>().rect.height / 2);
        selfieStreams.transform.GetChild(1).transform.GetChild(1).transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-canvas.GetComponent<RectTransform>().rect.width / 4, canvas.GetComponent<RectTransform>().rect.height / 4);

        selfieStreams.transform.GetChild(1).transform.GetChild(2).transform.GetComponent<RectTransform>().sizeDelta = new Vector2(canvas.GetComponent<RectTransform>().rect.width / 2, canvas.GetComponent<RectTransform>().rect.height / 2);
        selfieStreams.transform.GetChild(1).transform.GetChild(2).transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(canvas.GetComponent<RectTransform>().rect.width / 4, canvas.GetComponent<RectTransform>().rect.height / 4);

        //3 - 4 users
        selfieStreams.transform.GetChild(2).transform.GetChild(0).transform.GetComponent<RectTransform>().sizeDelta = new Vector2(375, 666.5f);
        selfieStreams.transform.GetChild(2).transform.GetChild(0).transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(canvas.GetComponent<RectTransform>().rect.width / 4, -canvas.GetComponent<RectTransform>().rect.height / 4);

        selfieStreams.transform.GetChild(2).transform.GetChild(1).transform.GetComponent<RectTransform>().sizeDelta = new Vector2(canvas.GetComponent<RectTransform>().rect.width / 2, canvas.GetComponent<RectTransform>().rect.height / 2);
        selfieStreams.transform.GetChild(2).transform.GetChild(1).transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-canvas.GetComponent<RectTransform>().rect.width / 4, -canvas.GetComponent<RectTransform>().rect.height / 4);

        selfieStreams.transform.GetChild(2).transform.GetChild(2).transform.GetComponent<RectTransform>().sizeDelta = new Vector2(canvas.GetComponent<RectTransform>().rect.width / 2, canvas.GetComponent<RectTransform>().rect.height / 2);
        selfieStreams.transform.GetChild(2).transform.GetChild(2).transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(canvas.GetComponent<RectTransform>().rect.width / 4, canvas.GetComponent<RectTransform>().rect.height / 4);

        selfieStreams.transform.GetChild(2).transform.GetChild(3).transform.GetComponent<RectTransform>().sizeDelta = new Vector2(canvas.GetComponent<RectTransform>().rect.width / 2, canvas.GetComponent<RectTransform>().rect.height / 2);
        selfieStreams.transform.GetChild(2).transform.GetChild(3).transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-canvas.GetComponent<RectTransform>().rect.width / 4, canvas.GetComponent<RectTransform>().rect.height / 4);

        //3 - 5 users
        float _surfaceHeight = canvas.GetComponent<RectTransform>().rect.height / 3;
        float _surfaceWidth = canvas.GetComponent<RectTransform>().rect.width;
        float _surfaceWidthSmall = canvas.GetComponent<RectTransform>().rect.width / 2;
        float _smallSurfacePosX = canvas.GetComponent<RectTransform>().rect.width / 4;

        selfieStreams.transform.GetChild(3).transform.GetChild(0).transform.GetComponent<RectTransform>().sizeDelta = new Vector2(_surfaceWidth, _surfaceHeight);
        selfieStreams.transform.GetChild(3).transform.GetChild(0).transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -_surfaceHeight);

        Transform _s1 = selfieStreams.transform.GetChild(3).transform.GetChild(1).transform;
        _s1.GetComponent<RectTransform>().sizeDelta = new Vector2(_surfaceWidthSmall, _surfaceHeight);
        _s1.GetComponent<RectTransform>().anchoredPosition = new Vector2(-_smallSurfacePosX, _surfaceHeight);

        Transform _s2 = selfieStreams.transform.GetChild(3).transform.GetChild(2).transform;
        _s2.GetComponent<RectTransform>().sizeDelta = new Vector2(_surfaceWidthSmall, _surfaceHeight);
        _s2.GetComponent<RectTransform>().anchoredPosition = new Vector2(_smallSurfacePosX, _surfaceHeight);

        Transform _s3 = selfieStreams.transform.GetChild(3).transform.GetChild(3).transform;
        _s3.GetComponent<RectTransform>().sizeDelta = new Vector2(_surfaceWidthSmall, _surfaceHeight);
        _s3.GetComponent<RectTransform>().anchoredPosition = new Vector2(-_smallSurfacePosX, 0);

        Transform _s4 = selfieStreams.transform.GetChild(3).transform.GetChild(4).transform;
        _s4.GetComponent<RectTransform>().sizeDelta = new Vector2(_surfaceWidthSmall, _surfaceHeight);
        _s4.GetComponent<RectTransform>().anchoredPosition = new Vector2(_smallSurfacePosX, 0);

        //3 - 6 users
        selfieStreams.transform.GetChild(4).transform.GetChild(0).transform.GetComponent<RectTransform>().sizeDelta = new Vector2(_surfaceWidthSmall, _surfaceHeight);
        selfieStreams.transform.GetChild(4).transform.GetChild(0).transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(_smallSurfacePosX, -_surfaceHeight);

        selfieStreams.transform.GetChild(4).transform.GetChild(1).transform.GetComponent<RectTransform>().sizeDelta = _s1.GetComponent<RectTransform>().sizeDelta;
        selfieStreams.transform.GetChild(4).transform.GetChild(1).transform.GetComponent<RectTransform>().anchoredPosition = _s1.GetComponent<RectTransform>().anchoredPosition;

        selfieStreams.transform.GetChild(4).transform.GetChild(2).transform.GetComponent<RectTransform>().sizeDelta = _s2.GetComponent<RectTransform>().sizeDelta;
        selfieStreams.transform.GetChild(4).transform.GetChild(2).transform.GetComponent<RectTransform>().anchoredPosition = _s2.GetComponent<RectTransform>().anchoredPosition;

        selfieStreams.transform.GetChild(4).transform.GetChild(3).transform.GetComponent<RectTransform>().sizeDelta = _s3.GetComponent<RectTransform>().sizeDelta;
        selfieStreams.transform.GetChild(4).transform.GetChild(3).transform.GetComponent<RectTransform>().anchoredPosition = _s3.GetComponent<RectTransform>().anchoredPosition;

        selfieStreams.transform.GetChild(4).transform.GetChild(4).transform.GetComponent<RectTransform>().sizeDelta = _s4.GetComponent<RectTransform>().sizeDelta;
        selfieStreams.transform.GetChild(4).transform.GetChild(4).transform.GetComponent<RectTransform>().anchoredPosition = _s4.GetComponent<RectTransform>().anchoredPosition;

        selfieStreams.transform.GetChild(4).transform.GetChild(5).transform.GetComponent<RectTransform>().sizeDelta = new Vector2(_surfaceWidthSmall, _surfaceHeight);
        selfieStreams.transform.GetChild(4).transform.GetChild(5).transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(-_smallSurfacePosX, -_surfaceHeight);

        // Hide all rooms
        foreach (Transform _child in selfieStreams.transform)
        {
            _child.gameObject.SetActive(false);
        }
    }

    private GameObject getFrameObject(GameObject frame)
    {
        return selfiePushFrame.gameObject;
    }

    public void reparentSeflies()
    {
        _selfie = selfiePushFrame;
        selfieCamera.transform.SetParent(selfieContainer);
        selfieCamera.SetActive(false);
        _selfie.SetActive(true);
    }

    public void resetSelfiePushFrame()
    {
        _selfie.transform.SetParent(selfieContainer);
        StartCoroutine(resettingSelfiePushFrame());
    }

    IEnumerator resettingSelfiePushFrame()
    {
        yield return new WaitForEndOfFrame();

        RectTransform _rt = _selfie.GetComponent<RectTransform>();

        _rt.anchorMin = new Vector2(0.0f, 0.0f);
        _rt.anchorMax = new Vector2(1.0f, 1.0f);
        _rt.pivot = new Vector2(0.5f, 0.5f);
        _rt.offsetMin = new Vector2(0, 0);
        _rt.offsetMax = new Vector2(0, 0);
        _rt.localPosition = Vector3.zero;

        _rt.localScale = new Vector3(1, 1, 1);
    }

    //called to rearrange rooms when peers join or leave
    public void arrangeSelfieStreams(bool isLoadGame = false)
    {
        if ((!Config.REARRANGE_LAYOUTS_FROM_VIDEO_SURFACE && !isLoadGame) || DorreRelRoom.instance.isGameLoading) return;

        Debug.Log($"[PlayerLayoutsController] arrangeSelfieStreams isSendFrame: {_dorreRelRoom.isSendFrame}");

        int _numOfAllUsersInRoom = _dorreRelRoom.uids.Count;

        if (_numOfAllUsersInRoom > Config.MAXIMUM_NUM_OF_PLAYERS)
        {
            return;
        }

        float _scaleFactor;

        _scaleFactor = canvas.GetComponent<RectTransform>().rect.width / 360;

        _selfie = selfiePushFrame;
        selfieCamera.transform.SetParent(selfieContainer);
        selfieCamera.SetActive(false);
        _selfie.SetActive(true);

        // Hide all rooms
        foreach (Transform _child in selfieStreams.transform)
        {
            _child.gameObject.SetActive(false);
        }

        if (_numOfAllUsersInRoom <= 1) //In case only local _player present (1 user)
        {
            anchorSelfStreamToTop(true);

            selfiePushFrame.transform.localScale = new Vector3(1, 1, 1);
            return;
        }

        //Toggle grid layout based on number of other users in the room
        selfieStreams.transform.GetChild(_numOfAllUsersInRoom - 2).gameObject.SetActive(true);
        anchorSelfStreamToTop(false);

        // set hostsurfaces parent to the canvas otherwise
        foreach (string _otherUserId in _dorreRelRoom.otherUserIds)
        {
            _dorreRelRoom.hostSurfaces[_otherUserId].transform.SetParent(canvas.transform);
        }

        _selfie.transform.SetParent(canvas.transform);

        int num = 0;
        if (_numOfAllUsersInRoom == 2) //_player plus one network user
        {
            float _surfaceWidth = 360 * _scaleFactor;

            // Width of frame relative to surface
            float scaleFactor = _surfaceWidth / getFrameObject(_selfie).GetComponent<RectTransform>().rect.width;

            _selfie.transform.SetParent(selfieStreams.transform.GetChild(0).transform.GetChild(0).transform); // change sibling index for rows
            _selfie.transform.SetAsFirstSibling();
            _selfie.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            getFrameObject(_selfie).transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);

            foreach (string _otherUserId in _dorreRelRoom.otherUserIds)
            {
                _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].transform.SetParent(selfieStreams.transform.GetChild(0).transform.GetChild(1).transform);
                _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].transform.SetAsFirstSibling();
                _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

                // Width of video surfaces invalid until local scale is initialized
                if (_dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].GetComponent<RectTransform>().rect.width != 0)
                {
                    float _surfaceWidthBasedOnScaleFactor = 360 * _scaleFactor;

                    // Width of frame relative to surface
                    float _scale = _surfaceWidthBasedOnScaleFactor /
                        _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].GetComponent<RectTransform>().rect.width;

                    _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].transform.localScale =
                        new Vector3(_scale, _scale, 1);
                }

                num += 1;
            }
        }
        else if (_numOfAllUsersInRoom == 3) //_player plus two network users
        {
            float _surfaceWidth = 360 * _scaleFactor;

            // Width of frame relative to surface
            float scaleFactor = _surfaceWidth / getFrameObject(_selfie).GetComponent<RectTransform>().rect.width;

            _selfie.transform.SetParent(selfieStreams.transform.GetChild(1).transform.GetChild(0).transform);
            _selfie.transform.SetAsFirstSibling();
            _selfie.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            getFrameObject(_selfie).transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);

            foreach (string _otherUserId in _dorreRelRoom.otherUserIds)
            {
                _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].transform.SetParent(selfieStreams.transform.GetChild(1).transform.GetChild(num + 1).transform);
                _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].transform.SetAsFirstSibling();
                _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

                // Width of video surfaces invalid until local scale is initialized
                if (_dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].GetComponent<RectTransform>().rect.width != 0)
                {
                    float _surfaceWidthBasedOnScaleFactor = 360 * _scaleFactor;

                    // Width of frame relative to surface
                    float _scale = _surfaceWidthBasedOnScaleFactor /
                        _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].GetComponent<RectTransform>().rect.width / 2;

                    _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].transform.localScale =
                        new Vector3(_scale, _scale, 1);
                }

                num += 1;
            }
        }
        else if (_numOfAllUsersInRoom == 4)
        {
            float _surfaceWidth = 360 * _scaleFactor;

            // Width of frame relative to surface
            float scaleFactor = _surfaceWidth / getFrameObject(_selfie).GetComponent<RectTransform>().rect.width / 2;

            _selfie.transform.SetParent(selfieStreams.transform.GetChild(2).transform.GetChild(0).transform);
            _selfie.transform.SetAsFirstSibling();
            _selfie.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            getFrameObject(_selfie).transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);

            foreach (string _otherUserId in _dorreRelRoom.otherUserIds)
            {
                _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].transform.SetParent(selfieStreams.transform.GetChild(2).transform.GetChild(num + 1).transform);
                _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].transform.SetAsFirstSibling();
                _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

                // Width of video surfaces invalid until local scale is initialized
                if (_dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].GetComponent<RectTransform>().rect.width != 0)
                {
                    float _surfaceWidthBasedOnScaleFactor = 360 * _scaleFactor;

                    // Width of frame relative to surface
                    float _scale = _surfaceWidthBasedOnScaleFactor /
                        _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].GetComponent<RectTransform>().rect.width / 2;

                    _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].transform.localScale =
                        new Vector3(_scale, _scale, 1);
                }

                num += 1;
            }
        }
        else if (_numOfAllUsersInRoom == 5)
        {
            float _surfaceWidth = 360 * _scaleFactor;

            // Width of frame relative to surface
            float scaleFactor = _surfaceWidth / getFrameObject(_selfie).GetComponent<RectTransform>().rect.width;

            _selfie.transform.SetParent(selfieStreams.transform.GetChild(3).transform.GetChild(0).transform);
            _selfie.transform.SetAsFirstSibling();
            _selfie.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            getFrameObject(_selfie).transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);

            foreach (string _otherUserId in _dorreRelRoom.otherUserIds)
            {
                _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].transform.SetParent(selfieStreams.transform.GetChild(3).transform.GetChild(num + 1).transform);
                _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].transform.SetAsFirstSibling();
                _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

                // Width of video surfaces invalid until local scale is initialized
                if (_dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].GetComponent<RectTransform>().rect.width != 0)
                {
                    float _surfaceWidthBasedOnScaleFactor = 360 * _scaleFactor;

                    // Width of frame relative to surface
                    float _scale = _surfaceWidthBasedOnScaleFactor /
                        _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].GetComponent<RectTransform>().rect.width / 2;

                    _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].transform.localScale =
                        new Vector3(_scale, _scale, 1);
                }

                num += 1;
            }
        }
        else if (_numOfAllUsersInRoom == 6)
        {
            float _surfaceWidth = 360 * _scaleFactor;

            // Width of frame relative to surface
            float scaleFactor = _surfaceWidth / getFrameObject(_selfie).GetComponent<RectTransform>().rect.width / 2;

            _selfie.transform.SetParent(selfieStreams.transform.GetChild(4).transform.GetChild(0).transform);
            _selfie.transform.SetAsFirstSibling();
            _selfie.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            getFrameObject(_selfie).transform.localScale = new Vector3(scaleFactor, scaleFactor, 1);

            foreach (string _otherUserId in _dorreRelRoom.otherUserIds)
            {
                _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].transform.SetParent(selfieStreams.transform.GetChild(4).transform.GetChild(num + 1).transform);
                _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].transform.SetAsFirstSibling();
                _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

                // Width of video surfaces invalid until local scale is initialized
                if (_dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].GetComponent<RectTransform>().rect.width != 0)
                {
                    float _surfaceWidthBasedOnScaleFactor = 360 * _scaleFactor;

                    // Width of frame relative to surface
                    float _scale = _surfaceWidthBasedOnScaleFactor /
                        _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].GetComponent<RectTransform>().rect.width / 2;

                    _dorreRelRoom.hostSurfaces[_dorreRelRoom.otherUserIds[num]].transform.localScale =
                        new Vector3(_scale, _scale, 1);
                }

                num += 1;
            }
        }
    }

    private void anchorSelfStreamToTop(bool isAnchor)
    {
        if (isAnchor)
        {
            selfieCamera.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 1f);
            selfieCamera.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 1f);
            selfieCamera.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
            selfieCamera.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

            repositionToolBar(true);
        }
        else
        {
            selfieCamera.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0.5f);
            selfieCamera.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0.5f);
            selfieCamera.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
            selfieCamera.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);

            repositionToolBar(false);
        }
    }

    public void repositionToolBar(bool isAnchor)
    {
        Debug.Log("[PlayerLayoutsController] repositionToolBar selfieCamera height: " + selfieCamera.GetComponent<RectTransform>().rect.height + " canvas height: " + canvas.GetComponent<RectTransform>().rect.height);

        if ((selfieCamera.GetComponent<RectTransform>().rect.height + 100) >= canvas.GetComponent<RectTransform>().rect.height ||
            selfieCamera.GetComponent<RectTransform>().rect.height == 0) return;

        if (isAnchor)
        {
            GameObject _gameObject = new GameObject();
            _gameObject.transform.SetParent(overlayCanvas);
            _gameObject.AddComponent<RectTransform>();

            _gameObject.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 1f);
            _gameObject.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 1f);
            _gameObject.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
            _gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            _gameObject.transform.localScale = new Vector3(1, 1, 1);

            _gameObject.GetComponent<RectTransform>().sizeDelta = // frame height must be the same height of selfieCamera.
                new Vector2(selfieCamera.GetComponent<RectTransform>().rect.width,
                selfieCamera.GetComponent<RectTransform>().rect.height);

            toolBar.transform.SetParent(_gameObject.transform);
            toolBar.GetComponent<RectTransform>().anchorMin = new Vector2(0.5f, 0f);
            toolBar.GetComponent<RectTransform>().anchorMax = new Vector2(0.5f, 0f);
            toolBar.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
            toolBar.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, -65f);

            toolBar.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0f);
            toolBar.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 0f);
            toolBar.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 1f);
            toolBar.transform.SetParent(overlayCanvas); // must be after all attributes are set.
            toolBar.SetSiblingIndex(7); //based on default layouts
            toolBar.GetComponent<RectTransform>().offsetMin = new Vector2(0, toolBar.GetComponent<RectTransform>().offsetMin.y);
            toolBar.GetComponent<RectTransform>().offsetMax = new Vector2(0, toolBar.GetComponent<RectTransform>().offsetMax.y);

            Destroy(_gameObject);
        }
        else
        {
            toolBar.GetComponent<RectTransform>().anchorMin = new Vector2(0f, 0f);
            toolBar.GetComponent<RectTransform>().anchorMax = new Vector2(1f, 0f);
            toolBar.GetComponent<RectTransform>().pivot = new Vector2(0.5f, 0.5f);
            toolBar.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 100f);
        }
    }
}
}
