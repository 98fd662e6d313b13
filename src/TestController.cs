/*
 * Empty base class that the test scene controllers derive from.
 */
using UnityEngine;

public class TestController : MonoBehaviour {
}
