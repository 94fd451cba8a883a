/*
 * Turns trigger contacts of a die into sound: contacts with objects tagged "dice" are ignored, and
 * otherwise the squared speed of the die's rigidbody sets the strength.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace TeltaBex
{
    public class DiceCollider : MonoBehaviour
    {
        public Dice dice;

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.tag == "dice")
                return;
            
            // Fast dice divide squared speed by 100 and slow ones by 8; e.g. 25 gives 0.25 and 4
            // gives 0.5.
            if (dice.rbd.velocity.sqrMagnitude >= 10)
            {            
                UIDndDiceController.instance.playDiceAudio(dice.rbd.velocity.sqrMagnitude / 100);        
                return;
            }
            
            if (dice.rbd.velocity.sqrMagnitude < 10)
            {            
                UIDndDiceController.instance.playDiceAudio(dice.rbd.velocity.sqrMagnitude / 8);        
                return;
            }
        }
    }
}
