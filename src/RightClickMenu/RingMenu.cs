using System;
using UnityEngine;

namespace RightClickMenu
{
    /// <summary>
    /// A ring of cake pieces around the point where the menu is opened, one piece for each element
    /// of Data, the first at the top and the others clockwise. The piece under the pointer is lit;
    /// a left click calls callback with that piece's index and closes the menu.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class RingMenu : MonoBehaviour
    {
        //The elements we show, in order around the ring
        public ScrollView Data;
        //The piece we copy for every element. Its CakePiece is a radial fill starting at the top
        //and going clockwise, and its Icon sits above the centre at the distance we keep for every icon
        public ScrollViewCakePiece CakePiecePrefab;

        //Called with the index of the chosen piece
        public Action<int> callback;

        //Degrees left empty between two pieces
        private const float GAP_WIDTH_DEGREE = 1f;
        private static readonly Color PIECE_COLOR = new Color(1f, 1f, 1f, 0.5f);
        private static readonly Color HIGHLIGHTED_PIECE_COLOR = new Color(1f, 1f, 1f, 0.75f);

        private ScrollViewCakePiece[] _pieces = new ScrollViewCakePiece[0];

        void Start()
        {
            int count = Data.elements.Length;
            if (count == 0)
            {
                return;
            }

            float stepLength = 360f / count;
            float iconDistance = Vector3.Distance(CakePiecePrefab.Icon.transform.localPosition, CakePiecePrefab.CakePiece.transform.localPosition);

            _pieces = new ScrollViewCakePiece[count];
            for (int i = 0; i < count; i++)
            {
                ScrollViewCakePiece piece = Instantiate(CakePiecePrefab, transform);
                piece.transform.localPosition = Vector3.zero;
                piece.transform.localRotation = Quaternion.identity;

                //Piece i covers the step centred i steps clockwise from the top, less the gap.
                //Turning the image counterclockwise by z moves the start of its fill z degrees back
                float pieceStart = i * stepLength - stepLength / 2f + GAP_WIDTH_DEGREE / 2f;
                piece.CakePiece.fillAmount = (stepLength - GAP_WIDTH_DEGREE) / 360f;
                piece.CakePiece.transform.localPosition = Vector3.zero;
                piece.CakePiece.transform.localRotation = Quaternion.Euler(0f, 0f, -pieceStart);
                piece.CakePiece.color = PIECE_COLOR;

                //The icon goes in the middle of its piece
                float iconAngle = i * stepLength * Mathf.Deg2Rad;
                piece.Icon.transform.localPosition = new Vector3(Mathf.Sin(iconAngle), Mathf.Cos(iconAngle), 0f) * iconDistance;
                piece.Icon.sprite = Data.elements[i].Icon;

                _pieces[i] = piece;
            }
        }

        void Update()
        {
            int activeElement = pieceUnderPointer();

            for (int i = 0; i < _pieces.Length; i++)
            {
                _pieces[i].CakePiece.color = (i == activeElement) ? HIGHLIGHTED_PIECE_COLOR : PIECE_COLOR;
            }

            if (Input.GetMouseButtonDown(0))
            {
                //With no pieces there is nothing to choose and -1 only closes the menu
                if (callback != null)
                {
                    callback(activeElement);
                }
                Destroy(gameObject);
            }
        }

        //Index of the piece in the direction of the pointer from the centre, -1 without pieces
        private int pieceUnderPointer()
        {
            if (_pieces.Length == 0)
            {
                return -1;
            }

            Canvas canvas = GetComponentInParent<Canvas>();
            Camera cam = (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay) ? null : canvas.worldCamera;
            Vector2 pointer;
            RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, Input.mousePosition, cam, out pointer);

            //Degrees clockwise from the top, then shifted half a step so each piece's range starts at 0
            float stepLength = 360f / _pieces.Length;
            float pointerAngle = Mathf.Atan2(pointer.x, pointer.y) * Mathf.Rad2Deg;
            float angleInRing = Mathf.Repeat(pointerAngle + stepLength / 2f, 360f);

            return Mathf.Min(_pieces.Length - 1, Mathf.FloorToInt(angleInRing / stepLength));
        }
    }
}
