using System.Collections.Generic;
using UnityEngine;

namespace TeltaBex
{
    /// <summary>
    /// Reads and marks the face of a die. The face angle tables on Dice hold, for each face in face
    /// order, the rotation that turns that face to the top. The face on top is therefore the one
    /// whose table rotation would lift the same side of the die that points up now.
    /// </summary>
    public class DiceHighlight : MonoBehaviour
    {
        /// <summary>
        /// One marker per face, in face order like the angle tables. Only the marker of the
        /// highlighted face is shown.
        /// </summary>
        public List<GameObject> sideHighlights = new List<GameObject>();

        public void highlightSide(int side)
        {
            for (var i = 0; i < sideHighlights.Count; i++)
            {
                // The markers are children of the die, and the fade destroys those.
                if (sideHighlights[i] != null)
                {
                    sideHighlights[i].SetActive(i == side - 1);
                }
            }
        }

        public void stopHighLightDice()
        {
            foreach (var sideHighlight in sideHighlights)
            {
                if (sideHighlight != null)
                {
                    sideHighlight.SetActive(false);
                }
            }
        }

        /// <summary>
        /// The world rotation is used, so turning the die about the vertical axis does not change
        /// the result, nor does moving it to another parent, as moveAndRotateToCamera does before
        /// it asks again. A die without a table for its type reads 0.
        /// </summary>
        public int getDiceNumber()
        {
            var faceAngles = getFaceAngles();
            var diceNumber = 0;
            var highestSide = float.MinValue;

            for (var i = 0; i < faceAngles.Count; i++)
            {
                // The side of the die, in its own space, that this face's rotation turns up, and
                // how high that side points now.
                var side = Quaternion.Inverse(Quaternion.Euler(faceAngles[i])) * Vector3.up;
                var sideHeight = (transform.rotation * side).y;

                if (sideHeight > highestSide)
                {
                    highestSide = sideHeight;
                    diceNumber = i + 1;
                }
            }

            return diceNumber;
        }

        private List<Vector3> getFaceAngles()
        {
            var dice = GetComponent<Dice>();

            if (dice.isD4)
            {
                return dice.d4Angles;
            }
            if (dice.isD6)
            {
                return dice.d6Angles;
            }
            if (dice.isD8)
            {
                return dice.d8Angles;
            }
            if (dice.isD10)
            {
                return dice.d10Angles;
            }
            if (dice.isD12)
            {
                return dice.d12Angles;
            }
            if (dice.isD20)
            {
                return dice.d20Angles;
            }

            return new List<Vector3>();
        }
    }
}
