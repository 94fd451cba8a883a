/*
 * Measures paths on the map with placed markers. spawnInitialPoint drops a first marker under the
 * cursor with its line and label hidden. While a token is selected, each Q press raycasts from the
 * cursor, drops a marker and draws a line, a segment label with a running total, and an arrow from
 * the previous marker. currentObject holds the last marker placed and starts as the ruler itself,
 * so a path begun without spawnInitialPoint measures from the ruler's position.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TeltaBex
{
    public class Ruler : MonoBehaviour
    {
        public GameObject markerPrefab;

        [HideInInspector]
        public GameObject currentObject;

        [HideInInspector]
        public int totalDistance;

        private Camera mapCamera;

        private Vector3 mousePos;

        [SerializeField]
        private GameObject newpoint;

        private Transform wayPointContainer;

        private Vector3 tempCurrent;

        // Start is called before the first frame update
        void Start()
        {
            mapCamera = MapController.instance.mapCamera;
            currentObject = this.gameObject;
            wayPointContainer = MapController.instance.wayPointContainer;
            totalDistance = 0;
        }

        public void spawnInitialPoint()
        {
            mousePos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0);

            Vector3 worldPosition;

            RaycastHit hit;

            // Raycasts up to 1000 units from the map camera through the cursor; on a miss nothing
            // is placed.
            if (Physics.Raycast(mapCamera.ScreenPointToRay(mousePos), out hit, 1000))
            {
                worldPosition = hit.point;

                newpoint = Instantiate(markerPrefab, worldPosition, Quaternion.identity);

                // The first marker has no previous point, so its line and label are hidden.
                newpoint.transform.Find("Line").gameObject.SetActive(false);
                newpoint.transform.Find("Canvas").gameObject.SetActive(false);

                newpoint.transform.SetParent(wayPointContainer);

                currentObject = newpoint;
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (MapController.instance.selectedToken == null)
            {
                return;
            }

            if (Input.GetKeyDown("q"))
            {
                mousePos = new Vector3(Input.mousePosition.x, Input.mousePosition.y, 0);

                Vector3 worldPosition;

                RaycastHit hit;

                if (Physics.Raycast(mapCamera.ScreenPointToRay(mousePos), out hit, 1000))
                {
                    worldPosition = hit.point;

                    newpoint = Instantiate(markerPrefab, worldPosition, Quaternion.identity);
                    newpoint.transform.SetParent(wayPointContainer);

                    // Segment length is truncated to whole metres and added to the running total;
                    // e.g. segments of 7.8 and then 4.5 give the labels "7m (7m)" and "4m (11m)".
                    var distance = (int)Vector3.Distance(currentObject.transform.position, newpoint.transform.position);
                    totalDistance = totalDistance + distance;

                    newpoint.GetComponentInChildren<TMP_Text>().text = (distance).ToString() + "m"
                        + " (" + totalDistance.ToString() + "m)";

                    LineRenderer lr = newpoint.GetComponentInChildren<LineRenderer>();
                    lr.SetPosition(0, currentObject.transform.position);
                    lr.SetPosition(1, newpoint.transform.position);
                    // When the previous point is higher, its height is lowered to the new point's,
                    // so the arrow follows the flattened line; otherwise the direction includes
                    // the rise.
                    if (currentObject.transform.position.y > newpoint.transform.position.y)
                    {
                        tempCurrent = new Vector3(currentObject.transform.position.x, newpoint.transform.position.y, currentObject.transform.position.z);
                    }
                    else
                    {
                        tempCurrent = currentObject.transform.position;
                    }

                    Vector3 dir = (newpoint.transform.position - tempCurrent).normalized;

                    Image img = newpoint.GetComponentInChildren<Image>();
                    // The arrow image is turned so its up axis points along the segment, then laid
                    // flat with X = 90 while keeping the resulting Y and Z.
                    img.transform.rotation = Quaternion.FromToRotation(new Vector3(0, 1, 0), dir);
                    img.transform.eulerAngles = new Vector3(90, img.transform.eulerAngles.y, img.transform.eulerAngles.z);

                    currentObject = newpoint;
                }
                else
                {
                    worldPosition = mapCamera.ScreenToWorldPoint(mousePos);
                }
            }
        }
    }
}
