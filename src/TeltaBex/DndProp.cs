/*
 * Keeps a prop's uniform scale, vertical offset and color name, and moves them between saved data,
 * the live targetProp and the prop menu. setLoadedPropProperties copies them from a saved
 * UIDndPropController.Prop, and setThumbnailProperties reads them back from targetProp.
 * loadPropProperties then writes them onto targetProp, applies the color and syncs the menu
 * sliders. hasScale, hasPosition and hasColor decide which menu groups are shown.
 */
using UnityEngine;
using System.Collections;

namespace TeltaBex {
    public class DndProp : MonoBehaviour {
        [Space(12)]
        public GameObject targetProp;
        public string propName = "";
        public bool hasColor;
        public bool hasScale;
        public bool hasPosition;
        public float scale, rotX, rotY, rotZ, posX, posY;
        public string color;


        public void setLoadedPropProperties(UIDndPropController.Prop prop){
            scale = prop.Scale;
            posY = prop.PosY;
            color = prop.Color;
        }

        public void setThumbnailProperties(){
            if(targetProp == null) return;
            // Only the x scale is read, and loadPropProperties writes it to all three axes, so a
            // prop scaled 2 by 1 by 1 comes back as 2 by 2 by 2.
            scale = targetProp.transform.localScale.x;
            posY = targetProp.transform.localPosition.y;
        }

        public void loadPropProperties(){
            if(targetProp == null) return;
                
            targetProp.transform.localScale = new Vector3(scale, scale, scale);
            // x and z are forced to 0, so the prop sits at its parent's origin and only its height
            // varies.
            targetProp.transform.localPosition = new Vector3(0, posY, 0);
            loadColor();
            loadInfoFrameProperties();
        }

        //prop menu properties
        private void loadColor(){
            if(targetProp == null) return;
            // Color is applied only when targetProp has a PropObject with a non-empty
            // gameObjectWithColors list. This check holds even when that PropObject colors its
            // specificMat instead of the list.
            if(targetProp.GetComponent<PropObject>() != null){
                if(targetProp.GetComponent<PropObject>().gameObjectWithColors.Count > 0){
                    targetProp.GetComponent<PropObject>().setObjectColor(color);
                }
            }
        }

        public void loadInfoFrameProperties(){
            // The regular sliders and the DM sliders receive the same values.
            UIDndPropController.instance.scaleSlider.value = scale;
            UIDndPropController.instance.yPosSlider.value = posY;

            UIDndPropController.instance.dmScaleSlider.value = scale;
            UIDndPropController.instance.dmYPosSlider.value = posY;            

            enablePropProperties();
        }

        //enable/disable various prop properties
        private void enablePropProperties(){
            // Each flag shows or hides three matching groups together: the regular one, the DM one
            // and the DM toolbar one.
            if(!hasScale){
                UIDndPropController.instance.scaleGroup.gameObject.SetActive(false);
                UIDndPropController.instance.dmScaleGroup.gameObject.SetActive(false);
                UIDndPropController.instance.dmScaleGroupToolbar.gameObject.SetActive(false);
            }else{
                UIDndPropController.instance.scaleGroup.gameObject.SetActive(true);
                UIDndPropController.instance.dmScaleGroup.gameObject.SetActive(true);
                UIDndPropController.instance.dmScaleGroupToolbar.gameObject.SetActive(true);
            }
            if(!hasPosition){
                UIDndPropController.instance.positionGroup.gameObject.SetActive(false);
                UIDndPropController.instance.dmPositionGroup.gameObject.SetActive(false);
                UIDndPropController.instance.dmPositionGroupToolbar.gameObject.SetActive(false);
            }else{
                UIDndPropController.instance.positionGroup.gameObject.SetActive(true);
                UIDndPropController.instance.dmPositionGroup.gameObject.SetActive(true);
                UIDndPropController.instance.dmPositionGroupToolbar.gameObject.SetActive(true);
            }



            if(!hasColor){
                UIDndPropController.instance.colorGroup.gameObject.SetActive(false);
                UIDndPropController.instance.dmColorGroup.gameObject.SetActive(false);
                UIDndPropController.instance.dmColorGroupToolbar.gameObject.SetActive(false);
            }else{
                UIDndPropController.instance.colorGroup.gameObject.SetActive(true);
                UIDndPropController.instance.dmColorGroup.gameObject.SetActive(true);
                UIDndPropController.instance.dmColorGroupToolbar.gameObject.SetActive(true);
            }
        }

        //For Prop Main Category Design
        public void onTapPropMainCategory(GameObject targetSelection){
            StartCoroutine(tappingPropMainCategory(targetSelection));
        }

        private IEnumerator tappingPropMainCategory(GameObject targetSelection){
            // Waiting for the end of the frame lets changes made earlier in the frame to this
            // object's "selection" child take effect before its state is read.
            yield return new WaitForEndOfFrame();

            // Both objects need a direct child named "selection", because Transform.Find returns
            // null otherwise and the access throws.
            if(transform.Find("selection").gameObject.activeSelf){
                targetSelection.transform.Find("selection").gameObject.SetActive(true);
            }else{
                targetSelection.transform.Find("selection").gameObject.SetActive(false); 
            }
        }
    }
}
