/*
 * Empty MonoBehaviour base class for the game's manager components.
 */
using UnityEngine;

namespace BaseFramework
{
    public class Manager : MonoBehaviour
    {
    }
}
