/*
 * Drives one die from throw to removal. For a physical die, OnEnable caches its collider,
 * highlight and rigidbody and schedules moveDice, which spins and pushes it. Update then waits for
 * the rigidbody to stop, reads the top face from DiceHighlight and reports it to
 * UIDndDiceController once, guarded by _isMoving. moveAndRotateToCamera later parents the die to
 * the camera, moves and turns it to show the read face, and ends in the dissolve coroutine, which
 * unregisters and destroys it. A die flagged isUI skips physics and is snapped to a given face by
 * the public rotateToNum overload, with smoke or dragon effects for a d20 showing 1 or 20.
 */
using System.Collections;
using System.Collections.Generic;
using MEC;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace TeltaBex
{
    public class Dice : MonoBehaviour
    {   
        /// <summary>
        /// Die kind used only to choose the type name that addDiceMessage sends to the controller.
        /// </summary>
        private enum diceValue
        {
            d4,
            d6,
            d8,
            d10,
            d12,
            d20
        }
        
        private DiceHighlight _diceHightlight;
        
        /// <summary>
        /// Per-face local Euler rotations, indexed by face number minus one, so each list needs at
        /// least as many entries as its die has faces; e.g. a 6 on a d6 reads d6Angles[5].
        /// </summary>
        public List<Vector3> d4Angles = new List<Vector3>();
        public List<Vector3> d6Angles = new List<Vector3>();
        public List<Vector3> d8Angles = new List<Vector3>();
        public List<Vector3> d10Angles = new List<Vector3>();
        public List<Vector3> d12Angles = new List<Vector3>();
        public List<Vector3> d20Angles = new List<Vector3>();

        public bool isUI;
        public Vector3 posInFrontOfCamera;
        public Rigidbody rbd;

        /// <summary>
        /// Face value read when the die comes to rest; _rotateObject checks it for the d20 1 and 20
        /// effects. It stays 1 until Update sets it.
        /// </summary>
        public int diceNum = 1;
        
        /// <summary>
        /// Die-type flags; every if-else chain below tests them in the order D4 to D20 and takes
        /// the first true one.
        /// </summary>
        public bool isD4;
        public bool isD6;
        public bool isD8;
        public bool isD10;
        public bool isD12;
        public bool isD20;

        public GameObject effect20;
        public GameObject effect01;
        public Material effect01Material;

        /// <summary>
        /// Set by stopAllCoroutines so that a die being removed no longer lowers the controller's
        /// count of dice in motion when it settles.
        /// </summary>
        public bool destroyingDice;
        
        /// <summary>
        /// Armed by moveDice and cleared by Update once the result is reported, so the rest check
        /// fires once per throw and never before the throw starts.
        /// </summary>
        private bool _isMoving;

        private Vector3 _initPos;

        private Vector3 _targetRotationEuler;

        private Rigidbody _rigidBody;

        /// <summary>
        /// True while a UI d20 plays its 1 or 20 effect; destroyDice then leaves the object for the
        /// effect coroutine to destroy.
        /// </summary>
        private bool _isSpecialFX;

        private MeshCollider _meshCollider;
        private BoxCollider _boxCollider;

        /// <summary>
        /// Handles kept so stopAllCoroutines can kill the move, rotate and fade coroutines before
        /// starting a new fade.
        /// </summary>
        private CoroutineHandle fadingAndDestroyingDice, moveObject, rotateObject;
        
        /// <summary>
        /// Snaps, without animation, to the face in resultIn and highlights it. A string that does
        /// not parse leaves result at 0, so the list index becomes -1 and throws
        /// ArgumentOutOfRangeException; e.g. "4" on a d8 reads d8Angles[3].
        /// </summary>
        public void rotateToNum(string resultIn)
        {
            var result = 0;
            int.TryParse(resultIn, out result);

            if (isD4)
            {
                transform.localEulerAngles = d4Angles[result - 1];
                GetComponent<DiceHighlight>().highlightSide(result);
            }
            else if (isD6)
            {
                transform.localEulerAngles = d6Angles[result - 1];
                GetComponent<DiceHighlight>().highlightSide(result);
            }
            else if (isD8)
            {
                transform.localEulerAngles = d8Angles[result - 1];
                GetComponent<DiceHighlight>().highlightSide(result);
            }
            else if (isD10)
            {
                transform.localEulerAngles = d10Angles[result - 1];
                GetComponent<DiceHighlight>().highlightSide(result);
            }
            else if (isD12)
            {
                transform.localEulerAngles = d12Angles[result - 1];
                GetComponent<DiceHighlight>().highlightSide(result);
            }
            else if (isD20)
            {
                transform.localEulerAngles = d20Angles[result - 1];
                GetComponent<DiceHighlight>().highlightSide(result);

                // Only a d20 gets special effects: 1 plays the smoke coroutine, and 20 restarts
                // the scale-up animation from time 0 and plays the dragon effect. Both effect
                // coroutines destroy or fade the die themselves, which is why _isSpecialFX is set.
                if (result == 1)
                {
                    Timing.RunCoroutine(playSmokeEffect());
                    _isSpecialFX = true;
                }
                else if (result == 20)
                {
                    GetComponent<Animator>().Play("diceScaleUp", -1, 0);
                    Timing.RunCoroutine(playDragonEffect());
                    _isSpecialFX = true;
                }
            }
        }

        /// <summary>
        /// Collision sound strength is the relative speed divided by 10, e.g. 6 units/s gives 0.6;
        /// d20 and UI dice make no sound here.
        /// </summary>
        private void OnCollisionEnter(Collision collision)
        {            
            if (isD20 || isUI)
                return;
            
            UIDndDiceController.instance.playDiceAudio(collision.relativeVelocity.magnitude / 10);        
        } 
        
        /// <summary>
        /// UI dice return before caching, so their _rigidBody, colliders and _diceHightlight stay
        /// null; Update and moveDice test isUI first because of this.
        /// </summary>
        private void OnEnable()
        {
            if (isUI)
            {
                return;
            }
            
            // A d6 uses a BoxCollider and every other die a MeshCollider; turnOffCollisions relies
            // on the same split, since the other field stays null.
            if (isD6)
            {
                _boxCollider = GetComponent<BoxCollider>();
            }
            
            else
            {
                _meshCollider = GetComponent<MeshCollider>();
            }
            _diceHightlight = GetComponent<DiceHighlight>();
            _rigidBody = GetComponent<Rigidbody>();

            // Every throw starts from the same orientation, turned 180 degrees about Y.
            transform.localEulerAngles = new Vector3(0, 180, 0);
            Invoke("enableCollider", Random.Range(0.2f, 1));
            // The throw is applied 0.25 s after enabling.
            Invoke("moveDice", 0.25f);
        }

        private void enableCollider()
        {
        }

        /// <summary>
        /// Applies the throw: an impulse torque around the cross product of two camera-projected
        /// points, then a forward force, and arms the rest check in Update.
        /// </summary>
        private void moveDice()
        {
            if (isUI)
            {
                return;
            }
            
            var placeHolderPos = transform.position;
            // The die's x and y are used as screen coordinates, and z = 25 sets the projection
            // depth, so the projected point lies 25 units in front of the camera.
            placeHolderPos.z = 25f;
            
            var yPos = Mathf.Clamp(placeHolderPos.y / 10, 5f, 70f);
            var remappedPos = UIDndCameraController.instance.mainCamera.GetComponent<Camera>().ScreenToWorldPoint(new Vector3(placeHolderPos.x, placeHolderPos.y, yPos));

            remappedPos.y = Mathf.Clamp(remappedPos.y, -114.5f, 100f);

            _initPos = UIDndCameraController.instance.mainCamera.GetComponent<Camera>().ScreenToWorldPoint(_initPos);
            remappedPos = UIDndCameraController.instance.mainCamera.GetComponent<Camera>().ScreenToWorldPoint(placeHolderPos); 

            // The cross product is perpendicular to both points and gives the spin axis; its
            // length times 10 sets the spin strength.
            _rigidBody.AddTorque(Vector3.Cross(remappedPos, _initPos) * 10, ForceMode.Impulse); 
            
            // A force of 900 along the die's forward axis, applied once with the default
            // ForceMode.Force.
            var forward = 900f * transform.forward;
            _rigidBody.AddForce(forward);

            _isMoving = true;
        }

        private void Update()
        {
            if (isUI)
            {
                return;
            }

            // Velocity must be exactly zero; the _isMoving guard keeps a die that has not yet been
            // thrown from reporting.
            if (_rigidBody.velocity.magnitude == 0 && _isMoving)
            {
                // Order matters: the face is read before the highlight stops, then the die is made
                // kinematic and its collider turned off so nothing moves it off the reported face.
                diceNum = _diceHightlight.getDiceNumber(); 
                _diceHightlight.stopHighLightDice();
                _rigidBody.isKinematic = true;
                turnOffCollisions();

                if (isD4)
                {
                    addDiceMessage(diceValue.d4);
                }
                else if (isD6)
                {
                    addDiceMessage(diceValue.d6);
                }
                else if (isD8)
                {
                    addDiceMessage(diceValue.d8);
                }
                else if (isD10)
                {
                    addDiceMessage(diceValue.d10);
                }
                else if (isD12)
                {
                    addDiceMessage(diceValue.d12);
                }
                else if (isD20)
                {
                    addDiceMessage(diceValue.d20);
                }

                // Only a die that is not already being removed lowers the controller's in-motion
                // count.
                if(!destroyingDice)
                {
                    UIDndDiceController.instance.subtractDicesInMotion();
                }
                
                // Clearing the flag makes this block run once per throw.
                _isMoving = false;
            }
        }

        private void turnOffCollisions()
        {
            if (isD6)
            {
                _boxCollider.enabled = false;
            }
            else
            {
                _meshCollider.enabled = false;
            }
        }

        /// <summary>
        /// Parents the die to the camera, so posInFrontOfCamera and the coroutines' positions are
        /// camera-local. In third-party streaming mode the die glides there; otherwise the dissolve
        /// starts at once.
        /// </summary>
        public void moveAndRotateToCamera()
        {
            transform.SetParent(UIDndCameraController.instance.mainCamera.transform);
            
            if (DndConfig.IS_THIRD_PARTY_STREAMING)
            {
                moveObject = Timing.RunCoroutine(_moveObject(transform.localPosition, posInFrontOfCamera, 0.5f));
            }
            else
            {
                fadeAndDestroyDice();        
            }

              
            // getDiceNumber's int result selects the private rotateToNum(int) overload, which
            // animates only in streaming mode. A d4 is not turned; _moveObject fades it after 4 s
            // instead.
            if (!isD4)
            {
                rotateToNum(_diceHightlight.getDiceNumber());
            }
        }

        /// <summary>
        /// Waits 0.5 s, then lerps localPosition from source to target over overTime seconds and
        /// snaps to target; e.g. with overTime 0.5, the die is halfway 0.25 s into the lerp.
        /// </summary>
        private IEnumerator<float> _moveObject(Vector3 source, Vector3 target, float overTime)
        {
            yield return Timing.WaitForSeconds(0.5f);

            float startTime = Time.time;

            while (Time.time < startTime + overTime)
            {
                transform.localPosition = Vector3.Lerp(source, target, (Time.time - startTime) / overTime);

                yield return Timing.WaitForOneFrame;
            }

            transform.localPosition = target;

            // A d4 gets no rotate coroutine, so it is faded from here after a 4 s display.
            if (isD4)
            {
                yield return Timing.WaitForSeconds(4f);
                fadeAndDestroyDice(); 
            }
        }      
        
        /// <summary>
        /// Same timing as _moveObject but on local Euler angles; the start angles passed in are
        /// already shifted by 360 where needed so the lerp takes the short way round.
        /// </summary>
        private IEnumerator<float> _rotateObject(Vector3 source, Vector3 target, float overTime)
        {
            yield return Timing.WaitForSeconds(0.5f);

            float startTime = Time.time;

            while (Time.time < startTime + overTime)
            {
                transform.localEulerAngles = Vector3.Lerp(source, target, (Time.time - startTime) / overTime);

                yield return Timing.WaitForOneFrame;
            }

            transform.localEulerAngles = target;
            // A d20 showing 1 or 20 hands off to its effect coroutine, which fades the die itself;
            // any other result is shown for 4 s and then faded.
            if (diceNum == 1 && isD20)
            {
                Timing.RunCoroutine(playSmokeEffect());
            }
            else if (diceNum == 20 && isD20)
            {
                Timing.RunCoroutine(playDragonEffect());
            }
            else 
            {
                yield return Timing.WaitForSeconds(4f);
                fadeAndDestroyDice(); 
            }
        }

        /// <summary>
        /// Plays a two-burst smoke effect: sound and a first burst, then after 0.35 s the die's
        /// material is swapped to effect01Material, after 0.4 s more a second burst appears, and
        /// 2.5 s later the die is removed. UI dice first wait 0.75 s.
        /// </summary>
        private IEnumerator<float> playSmokeEffect()
        {
            if (isUI)
            {
                yield return Timing.WaitForSeconds(0.75f);
            }
            
            GetComponent<AudioSource>().Play();

            var smokeEffectClone = Instantiate(effect01);
            // UI effects take the layer matching the current map mode and become children of the
            // die with a RectTransform; after one frame they are centred on it, moved 3 units
            // toward -z and reset to zero rotation.
            if (isUI)
            {
                if (MapController.instance.is2DMap)
                    SetLayerRecursively(smokeEffectClone, "2DMap");
                else
                    SetLayerRecursively(smokeEffectClone, "ChromaKey");
                
                smokeEffectClone.transform.SetParent(transform, false);   
                smokeEffectClone.AddComponent<RectTransform>();
                
                yield return Timing.WaitForOneFrame;
                smokeEffectClone.transform.localPosition = Vector3.zero;
                smokeEffectClone.transform.position = new Vector3(smokeEffectClone.transform.position.x, smokeEffectClone.transform.position.y, smokeEffectClone.transform.position.z -3);
                smokeEffectClone.transform.eulerAngles = Vector3.zero; 
            }
            else
            {
                // World dice place the burst unparented, 2 units along +z from the die.
                smokeEffectClone.transform.position = new Vector3(transform.position.x, transform.position.y, transform.position.z + 2); 
            }

            yield return Timing.WaitForSeconds(0.35f);
            // _fadingAndDestroyingDice reads Renderer.material later, so the dissolve then runs on
            // this swapped material.
            GetComponent<Renderer>().material = effect01Material;
            
            yield return Timing.WaitForSeconds(0.4f);
            
            var smokeEffectClone2 = Instantiate(effect01);
            if (isUI)
            {
                if (MapController.instance.is2DMap)
                    SetLayerRecursively(smokeEffectClone2, "2DMap");
                else
                    SetLayerRecursively(smokeEffectClone2, "ChromaKey");
                
                smokeEffectClone2.transform.SetParent(transform, false);
                smokeEffectClone2.AddComponent<RectTransform>();
                
                yield return Timing.WaitForOneFrame;
                smokeEffectClone2.transform.localPosition = Vector3.zero;
                smokeEffectClone2.transform.position = new Vector3(smokeEffectClone2.transform.position.x, smokeEffectClone2.transform.position.y, smokeEffectClone2.transform.position.z - 3);
                smokeEffectClone2.transform.eulerAngles = Vector3.zero; 
            }
            else
            {
                smokeEffectClone2.transform.position = transform.position;
            }

            yield return Timing.WaitForSeconds(2.5f);

            // A UI die is destroyed outright; a world die goes through the dissolve, which also
            // unregisters it from the controller.
            if (isUI)
            {
                Destroy(gameObject);
            }
            else
            {
                fadeAndDestroyDice();
            }
 
        }

        /// <summary>
        /// Shows the dragon effect for 6 s, destroying the effect on the same timer, then removes
        /// the die as playSmokeEffect does.
        /// </summary>
        private IEnumerator<float> playDragonEffect()
        {   
            var dragonEffect = Instantiate(effect20);
            if (isUI)
            {
                if (MapController.instance.is2DMap)
                    SetLayerRecursively(dragonEffect, "2DMap");
                else
                    SetLayerRecursively(dragonEffect, "ChromaKey");
                
                dragonEffect.transform.SetParent(transform, false);
                dragonEffect.AddComponent<RectTransform>();
                
                yield return Timing.WaitForOneFrame;                
                dragonEffect.transform.localPosition = Vector3.zero;
                dragonEffect.transform.position = new Vector3(dragonEffect.transform.position.x, dragonEffect.transform.position.y, dragonEffect.transform.position.z - 3);
                dragonEffect.transform.eulerAngles = Vector3.zero;
            }
            else
            {
                // World dice keep the effect parented to the die, tilted 100 degrees about its
                // local X and placed at an offset of (-0.5, -0.1, +0.5) from the die.
                dragonEffect.transform.parent = transform;
                dragonEffect.transform.Rotate(100, 0, 0,Space.Self);
                dragonEffect.transform.position =  new Vector3(transform.position.x - 0.5f, transform.position.y - 0.1f, transform.position.z + 0.5f); 
            }
            
            Destroy(dragonEffect, (6));
            
            yield return Timing.WaitForSeconds(6f);

            if (isUI)
            {
                Destroy(gameObject);
            }
            else
            {
                fadeAndDestroyDice();
            }
        }

        /// <summary>
        /// Depth-first: sets the layer on obj and then on every descendant, skipping null entries.
        /// </summary>
        private void SetLayerRecursively(GameObject obj, string newLayer)
        {
            if (null == obj)
            {
                return;
            }

            obj.layer = LayerMask.NameToLayer(newLayer);

            foreach (Transform child in obj.transform)
            {
                if (null == child)
                    continue;
                SetLayerRecursively(child.gameObject, newLayer);
            }
        }

        /// <summary>
        /// Picks the target rotation for face num, then for each axis shifts the start angle by 360
        /// when the gap exceeds 180, so the lerp turns the short way; e.g. current x 350 and target
        /// 10 give a gap of -340, so the start becomes -10 and the die turns 20 degrees, not 340.
        /// Only streaming mode starts the animation.
        /// </summary>
        private void rotateToNum(int num)
        {
            var currentRotationEuler = transform.localEulerAngles;
            var targetRotationX = currentRotationEuler.x;
            var targetRotationY = currentRotationEuler.y;
            var targetRotationZ = currentRotationEuler.z;

            determineTargetEuler(num);
         
            if (_targetRotationEuler.x - currentRotationEuler.x > 180)
            {
                targetRotationX = currentRotationEuler.x + 360;
            }
            else if (_targetRotationEuler.x - currentRotationEuler.x < -180)
            {
                targetRotationX = currentRotationEuler.x - 360;
            }

            if (_targetRotationEuler.y - currentRotationEuler.y > 180)
            {
                targetRotationY = currentRotationEuler.y + 360;
            }
            else if (_targetRotationEuler.y - currentRotationEuler.y < -180)
            {
                targetRotationY = currentRotationEuler.y - 360;
            }

            if (_targetRotationEuler.z - currentRotationEuler.z > 180)
            {
                targetRotationZ = currentRotationEuler.z + 360;
            }

            else if (_targetRotationEuler.z - currentRotationEuler.z < -180)
            {
                targetRotationZ = currentRotationEuler.z - 360;
            }
            
            
            if (DndConfig.IS_THIRD_PARTY_STREAMING)
            {
                rotateObject = Timing.RunCoroutine(_rotateObject(new Vector3(targetRotationX, targetRotationY, targetRotationZ), _targetRotationEuler, 0.5f));
            }
            
        }
        
        /// <summary>
        /// Writes the face's rotation into _targetRotationEuler, indexed by targetNum minus one as
        /// in rotateToNum(string); a value outside 1 to the list size throws.
        /// </summary>
        private void determineTargetEuler(int targetNum)
        {
            if (isD4)
            {
                _targetRotationEuler = d4Angles[targetNum - 1];
            }
            else if (isD6)
            {
                _targetRotationEuler = d6Angles[targetNum - 1];
            }
            else if (isD8)
            {
                _targetRotationEuler = d8Angles[targetNum - 1];
            }
            else if (isD10)
            {
                _targetRotationEuler = d10Angles[targetNum - 1];
            }
            else if (isD12)
            {
                _targetRotationEuler = d12Angles[targetNum - 1];
            }
            else if (isD20)
            {
                _targetRotationEuler = d20Angles[targetNum - 1];
            }
        }
        
        /// <summary>
        /// Reports diceNum to the controller with the die's type name; e.g. a d12 that landed on 7
        /// sends ("d12", 7).
        /// </summary>
        private void addDiceMessage(diceValue diceValue)
        {
            switch (diceValue)
            {

                case diceValue.d4:

                    UIDndDiceController.instance.inputDiceInfo("d4", diceNum);
                    break;

                case diceValue.d6:
                    UIDndDiceController.instance.inputDiceInfo("d6", diceNum);
                    break;

                case diceValue.d8:
                    UIDndDiceController.instance.inputDiceInfo("d8", diceNum);
                    break;

                case diceValue.d10:
                    UIDndDiceController.instance.inputDiceInfo("d10", diceNum);
                    break;

                case diceValue.d12:
                    UIDndDiceController.instance.inputDiceInfo("d12", diceNum);
                    break;

                case diceValue.d20:
                    UIDndDiceController.instance.inputDiceInfo("d20", diceNum);
                    break;
            }
        }
        
        /// <summary>
        /// Sets destroyingDice first so a later rest check skips the in-motion count, kills the
        /// three tracked coroutines and starts a fresh dissolve.
        /// </summary>
        public void stopAllCoroutines()
        {
            destroyingDice = true;
            Timing.KillCoroutines(moveObject);
            Timing.KillCoroutines(rotateObject);
            Timing.KillCoroutines(fadingAndDestroyingDice);
            
            fadeAndDestroyDice();
        }

        /// <summary>
        /// Keeps the handle so stopAllCoroutines can kill this fade.
        /// </summary>
        public void fadeAndDestroyDice()
        { 
            fadingAndDestroyingDice = Timing.RunCoroutine(_fadingAndDestroyingDice());
        }
        
        /// <summary>
        /// Raises _DissolveAmount from 0 toward 1 over 1.5 s; past 0.4, about 0.6 s in, it removes
        /// the number graphic on every remaining frame. Afterwards the highlight stops, the
        /// controller drops the die and the object is destroyed. Renderer.material gives this
        /// renderer its own material instance, so only this die dissolves.
        /// </summary>
        IEnumerator<float> _fadingAndDestroyingDice()
        {
            float overTime = 1.5f;

            Material mat = GetComponent<Renderer>().material;
            float startTime = Time.time;
            float a = 0f;

            while (Time.time < startTime + overTime)
            {
                a = Mathf.Lerp(0f, 1f, (Time.time - startTime) / overTime);
                mat.SetFloat("_DissolveAmount", a); 

                if (a > 0.4f)
                {
                    removeNumberGraphic(); 
                }
                yield return Timing.WaitForOneFrame;
            }

            _diceHightlight.stopHighLightDice();
            UIDndDiceController.instance.removeActiveDice(gameObject);
            Destroy(gameObject);
        }

        /// <summary>
        /// Disables DiceStats and destroys every child of the die, including any effect parented to
        /// it.
        /// </summary>
        private void removeNumberGraphic()
        {
            GetComponent<DiceStats>().enabled = false;
            
            foreach (var item in transform)
            {
                var child = (Transform) item;
                Destroy(child.gameObject);
            }
        }
        
        /// <summary>
        /// Destroys the die at once unless a UI d20 effect is playing, in which case that coroutine
        /// destroys it.
        /// </summary>
        public void destroyDice()
        {
            if (!_isSpecialFX)
            {
                Destroy(gameObject);
            }
        }
    }
}
