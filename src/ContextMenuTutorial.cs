/*
 * Declares ContextMenuTutorial, an empty class with no members.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ContextMenuTutorial
{
}
