/*
 * Static string helpers for name casing, spacing, random ids, file extensions and parsing vectors
 * from text. Each method works alone and keeps no state between calls.
 */
using System;
using System.IO;
using UnityEngine;

namespace TeltaBex
{
    public class StringUtils : MonoBehaviour
    {
        /// <summary>
        /// Drops every space and lowercases each letter except one that follows a space. For
        /// example, "Hello big World" becomes "helloBigWorld". Index 0 skips the space check, so a
        /// leading space is kept as a space. Empty input returns "".
        /// </summary>
        public static string camelCaseAndRemoveSpaces(string s)
        {
            string output = "";
            for (int i = 0; i < s.Length; i++)
            {
                string modified = "";
                if (i == 0)
                {
                    modified = s[0].ToString().ToLower();
                }
                else if (s[i] == ' ')
                {
                    continue;
                }
                else
                {
                    if (s[i - 1] == ' ')
                    {
                        modified = s[i].ToString().ToUpper();
                    }
                    else
                    {
                        modified = s[i].ToString().ToLower();
                    }
                }
                output += modified;
            }
            return output;
        }

        public static string UpperFirstLetter(string text)
        {
            // Uppercases the first character and lowercases the rest. For example, "hELLO" becomes
            // "Hello", and a single character is only uppercased.
            if (text == "")
                return "";
            else
                return char.ToUpper(text[0]) + (text.Length > 1 ? text.Substring(1).ToLower() : string.Empty);
        }

        /// <summary>
        /// Puts a space before each uppercase character and uppercases the whole result. For
        /// example, "myName" becomes "MY NAME". An uppercase first letter yields a leading space,
        /// so "MyName" becomes " MY NAME".
        /// </summary>
        public static string CapitalizeAndSpace(string input)
        {
            string output = "";

            foreach (char word in input)
            {
                if (char.IsUpper(word))
                    output += " ";

                output += word.ToString().ToUpper();
            }

            return output;
        }
        /// <summary>
        /// Same splitting as CapitalizeAndSpace but lowercases instead. For example, "myName"
        /// becomes "my name".
        /// </summary>
        public static string LowercaseAndSpace(string input)
        {
            string output = "";

            foreach (char word in input)
            {
                if (char.IsUpper(word))
                    output += " ";

                output += word.ToString().ToLower();
            }

            return output;
        }
        /// <summary>
        /// Adds a space after every '+' or '-'. For example, "1+2-3" becomes "1+ 2- 3". Empty input
        /// yields "0" instead of an empty string.
        /// </summary>
        public static string spaceBetweenAddOrMinus(string input)
        {
            if (input == "")
                return "0";
            string output = "";

            foreach (char word in input)
            {
                output += word.ToString();
                if (word == '+' || word == '-')
                    output += " ";
            }

            return output;
        }

        public static string removeSpaces(string input)
        {
            return input.Replace(" ", "");
        }

        /// <summary>
        /// Builds six random lowercase letters. The integer Random.Range excludes its maximum, so
        /// indexes run from 0 to 25. Two calls can return the same id.
        /// </summary>
        public static String generateRandomId()
        {
            System.String r = "";

            for (int i = 0; i < 6; i++)
            {
                r += "abcdefghijklmnopqrstuvwxyz"[UnityEngine.Random.Range(0, "abcdefghijklmnopqrstuvwxyz".Length)];
            }

            return r;
        }

        public static string getPathExtension(string pathIn)
        {
            return Path.GetExtension(pathIn);
        }

        /// <summary>
        /// Accepts "x,y" or "(x, y)", the form Vector2.ToString prints. For example, "(1.5, 2)"
        /// loses its parentheses, splits into "1.5" and " 2", and parses to (1.5, 2). float.Parse
        /// tolerates the leading space. Extra components are ignored, and fewer than two throw.
        /// </summary>
        public static Vector2 StringToVector2(string sVector)
        {
            // Remove the parentheses
            if (sVector.StartsWith("(") && sVector.EndsWith(")"))
            {
                sVector = sVector.Substring(1, sVector.Length - 2);
            }

            // split the items
            string[] sArray = sVector.Split(',');

            // store as a Vector2
            Vector2 result = new Vector2(
                float.Parse(sArray[0]),
                float.Parse(sArray[1])
                );

            return result;
        }

        /// <summary>
        /// Works the same way as StringToVector2 but reads three components. For example, "(1, 2,
        /// 3)" becomes (1, 2, 3).
        /// </summary>
        public static Vector3 StringToVector3(string sVector)
        {
            // Remove the parentheses
            if (sVector.StartsWith("(") && sVector.EndsWith(")"))
            {
                sVector = sVector.Substring(1, sVector.Length - 2);
            }

            // split the items
            string[] sArray = sVector.Split(',');

            // store as a Vector3
            Vector3 result = new Vector3(
                float.Parse(sArray[0]),
                float.Parse(sArray[1]),
                float.Parse(sArray[2]));

            return result;
        }
    }
}
