/*
 * Instantiates combatPrefab under parentContainer, keeping the prefab's local transform values,
 * whenever onTapAddCombatPrefab is called.
 */
using UnityEngine;

public class TestAddObject : MonoBehaviour
{
    public GameObject combatPrefab;
    public Transform parentContainer;
    public void onTapAddCombatPrefab(){
        GameObject g = Instantiate (combatPrefab);
        g.transform.SetParent (parentContainer, false);
    }
}
