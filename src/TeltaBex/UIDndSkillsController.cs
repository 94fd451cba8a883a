/*
 * Declares an empty MonoBehaviour with no fields or methods.
 */
namespace TeltaBex
{
    public class UIDndSkillsController : UnityEngine.MonoBehaviour
    {

    }
}
