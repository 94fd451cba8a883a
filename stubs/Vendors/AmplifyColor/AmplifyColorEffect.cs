// Stand-in for Amplify Color's camera effect: it keeps the colour-grading texture it is given and draws nothing.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
    public Texture LutTexture;
}
