using System.Collections.Generic;
using UnityEngine;

namespace TeltaBex
{
    /// <summary>
    /// Contains references to methods and data used for the saving of spawned creatures. 
    /// Uses the struct Creature, used for storing and accessing the Lists that make up creature persistence. 
    /// Also contains CreatureStringTest.
    /// </summary>
    public class SavedCreature : MonoBehaviour
    {
        /// <summary>
        /// Creates struct that is used to store values, that uses Lists, a type of array. 
        /// Uses the following:
        /// List<string> CreatureNames,
        /// List<string> CreatureIDs,
        /// List<Vector3> CreaturePositions,
        /// List<Vector3> CreatureRotations,
        /// List<Vector3> CreatureScales,
        /// List<string> CreatureURLs
        /// </summary>
        public struct Creature
        {
            /// <summary>
            /// A list of all the Creature Names in game.
            /// List<string> Creaturenames
            /// </summary>
            public List<string> CreatureNames;
            /// <summary>
            /// A list of all the Creature ID in game.
            /// List<string> CreatureIDs
            /// </summary>
            public List<string> CreatureIDs;
            /// <summary>
            /// List of all the creature positions in game.
            /// List<Vector3> creaturePositions
            /// </summary>
            public List<Vector3> CreaturePositions;
            /// <summary>
            /// A list of all the creature rotations in game.
            /// List<Vector3> CreatureRotations
            /// </summary>
            public List<Vector3> CreatureRotations;
            /// <summary>
            /// A list of all the creature scales in game.
            /// </summary>
            public List<Vector3> CreatureScales;
            /// <summary>
            /// A list of all the creature URL's' in game.
            /// List<string> CreatureURLs
            /// </summary>
            public List<string> CreatureURLs;

            /// <summary>
            /// Constructor of the Creature structure.
            /// </summary>
            /// <param name="creatureNames">The name of the creature in game.</param>
            /// <param name="creatureIDs">The unique id generated to this creature, referenced when interfacing with the creature in our database.</param>
            /// <param name="creaturePositions">The in game position of the creature.</param>
            /// <param name="creatureRotations">The in game rotation of the creature.</param>
            /// <param name="creatureScales">The in game scaling of the creature (In this context, the 2D sprites.)</param>
            /// <param name="creatureURLs">The URL for the 2D sprite for the creature.</param>
            public Creature(List<string> creatureNames, List<string> creatureIDs, List<Vector3> creaturePositions, List<Vector3> creatureRotations, List<Vector3> creatureScales, List<string> creatureURLs)
            {
                // The lists are stored by reference, not copied, so later changes by the caller
                // show through. Entries at the same index are meant to describe the same creature.
                CreatureNames = creatureNames;
                CreatureIDs = creatureIDs;
                CreaturePositions = creaturePositions;
                CreatureRotations = creatureRotations;
                CreatureScales = creatureScales;
                CreatureURLs = creatureURLs;
            }
        }
        /// <summary>
        /// Holds a test string and a list of sprite renderers.
        /// </summary>
        public struct CreatureStringTest
        {
            /// <summary>
            /// The test as a string
            /// </summary>
            public string Test;
            /// <summary>
            /// A list of sprite renderers.
            /// List<SpriteRenderer> StringTest
            /// </summary>
            public List<SpriteRenderer> StringTest;

            /// <summary>
            /// Constructor for the struct
            /// </summary>
            /// <param name="test">The test string</param>
            /// <param name="stringListTest">The list of sprite renderers.</param>
            public CreatureStringTest(string test, List<SpriteRenderer> stringListTest)
            {
                // The list is kept by reference.
                Test = test;
                StringTest = stringListTest;
            }
        }

        /// <summary>
        /// Makes this class a singleton, and sets the instance to itself when start is initialized.
        /// </summary>
        public static SavedCreature instance;
        /// <summary>
        /// The instance is set in Start, not Awake, so other objects' Awake methods run before it
        /// exists.
        /// </summary>
        void Start()
        {
            // A second SavedCreature in the scene replaces this reference.
            instance = this;
        }
    }
}
