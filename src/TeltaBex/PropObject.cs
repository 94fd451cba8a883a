/*
 * Tints a prop with one of six named colors held by UIDndPropController.instance. The color goes
 * either onto one specificMat or onto the Renderer of each object in gameObjectWithColors.
 */
using UnityEngine;
using System.Collections.Generic;

namespace TeltaBex {
    public class PropObject : MonoBehaviour {
        [Space(10)]
        public List<GameObject> gameObjectWithColors = new List<GameObject>();
        public bool setSpecificMaterial;
        public Material specificMat;

        public void setObjectColor(string colorIn){
            // When setSpecificMaterial is true the list is ignored, and changing specificMat
            // recolors every renderer that uses that material.
            if(setSpecificMaterial){
                setSpecificMatColor(colorIn);
                return;
            }

            foreach(GameObject go in gameObjectWithColors){
                // Names must match exactly in lowercase, so any other string such as "Red" leaves
                // the colors unchanged. Renderer.material gives each renderer its own material
                // instance, so only the listed objects change.
                switch (colorIn) {
                    case "red":
                        // Every listed object needs a Renderer, and "_Color" is the shader color
                        // property that is set.
                        go.GetComponent<Renderer>().material.SetColor("_Color", UIDndPropController.instance.red);
                        break;
                    case "green":
                        go.GetComponent<Renderer>().material.SetColor("_Color", UIDndPropController.instance.green);
                        break;
                    case "blue":
                        go.GetComponent<Renderer>().material.SetColor("_Color", UIDndPropController.instance.blue);
                        break;
                    case "yellow":
                        go.GetComponent<Renderer>().material.SetColor("_Color", UIDndPropController.instance.yellow);
                        break;
                    case "black":
                        go.GetComponent<Renderer>().material.SetColor("_Color", UIDndPropController.instance.black);
                        break;
                    case "white":
                        go.GetComponent<Renderer>().material.SetColor("_Color", UIDndPropController.instance.white);
                        break;
                }
            }
        }

        private void setSpecificMatColor(string colorIn){
            // Accepts the same six names as setObjectColor; any other string leaves specificMat
            // unchanged.
            switch (colorIn) {
                case "red":
                    specificMat.SetColor("_Color", UIDndPropController.instance.red);
                    break;
                case "green":
                    specificMat.SetColor("_Color", UIDndPropController.instance.green);
                    break;
                case "blue":
                    specificMat.SetColor("_Color", UIDndPropController.instance.blue);
                    break;
                case "yellow":
                    specificMat.SetColor("_Color", UIDndPropController.instance.yellow);
                    break;
                case "black":
                    specificMat.SetColor("_Color", UIDndPropController.instance.black);
                    break;
                case "white":
                    specificMat.SetColor("_Color", UIDndPropController.instance.white);
                    break;
            }
        }

    }
}
